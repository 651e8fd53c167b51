/*
 * XAF module updater that seeds security data and installs database objects after each schema
 * update. It ensures the User and Admin accounts exist, attaches the Default and Administrators
 * roles, and gives the Default role its permissions only when that role is first created. It then
 * recreates the SQL Server stored procedures and triggers listed in GetStoredProcedures and
 * GetTriggers. For each entry, CheckInDataBase drops any existing object of that name before the
 * CREATE script runs, so every update reinstalls the current script text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp;
using Microsoft.Extensions.Configuration;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Updating;
using FENVOTRO.Module.DatabaseUpdate;
using FENVOTRO.Module.BusinessObjects;
using FENVOTRO.Module.Controllers;

namespace FENVOTRO.Module.DatabaseUpdate {
    public class Updater : ModuleUpdater {
    public Updater(IObjectSpace objectSpace, Version currentDBVersion) : 
            base(objectSpace, currentDBVersion) {
        }
        /// <summary>
        /// Users and roles come first, then procedures, then triggers. The triggers are created on
        /// the Evrak and EvrakEk tables, which must already exist, so this work belongs after the
        /// schema update and not before it.
        /// </summary>
        public override void UpdateDatabaseAfterUpdateSchema() {
            base.UpdateDatabaseAfterUpdateSchema();
            CreateUsers();
            CreateStoredProcedures();
            CreateTriggers();
        }
        public override void UpdateDatabaseBeforeUpdateSchema() {
            base.UpdateDatabaseBeforeUpdateSchema();
        }

        /// <summary>
        /// Looks up each account by user name and creates it only when it is missing, so repeated
        /// runs do not duplicate accounts.
        /// </summary>
        void CreateUsers() {

			ApplicationUser user = 
                ObjectSpace.FirstOrDefault<ApplicationUser>(u => u.UserName == "User");
            if(user == null) {
                user = ObjectSpace.CreateObject<ApplicationUser>();
                user.UserName = "User";
                // If the configuration or the key is absent, the password falls back to an empty
                // string.
                user.SetPassword(Helper.Configuration?["UserPassword"] ?? "");
                // The user is committed before its password login record is created, because that
                // record is tied to the key string read back from the user.
                ObjectSpace.CommitChanges(); //This line persists created object(s).
                ((ISecurityUserWithLoginInfo)user).CreateUserLoginInfo(SecurityDefaults.PasswordAuthentication, 
                    ObjectSpace.GetKeyValueAsString(user)); // If a user named 'User' doesn't exist in the database, create this user
            }

            // The Default role is fetched or created, then added to User on every run, whether the
            // account is new or already existed.
            PermissionPolicyRole defaultRole = CreateDefaultRole();
            user.Roles.Add(defaultRole);
            ApplicationUser userAdmin = 
                ObjectSpace.FirstOrDefault<ApplicationUser>(u => u.UserName == "Admin");
            if(userAdmin == null) {
                userAdmin = ObjectSpace.CreateObject<ApplicationUser>();
                userAdmin.UserName = "Admin";
                userAdmin.SetPassword(Helper.Configuration?["AdminPassword"] ?? "");
                ObjectSpace.CommitChanges(); //This line persists created object(s).
                ((ISecurityUserWithLoginInfo)userAdmin).CreateUserLoginInfo(SecurityDefaults.PasswordAuthentication, 
                    ObjectSpace.GetKeyValueAsString(userAdmin)); // If a user named 'Admin' doesn't exist in the database, create this user
            }
            // If a role with the AdminRoleName doesn't exist in the database, create this role
            PermissionPolicyRole adminRole = 
                ObjectSpace.FirstOrDefault<PermissionPolicyRole>(r => r.Name == "Administrators");
            // A missing Administrators role is created. IsAdministrative is set on every run, even
            // for a role that already existed.
            if(adminRole == null) {
                adminRole = ObjectSpace.CreateObject<PermissionPolicyRole>();
                adminRole.Name = "Administrators";
            }
            adminRole.IsAdministrative = true;
            userAdmin.Roles.Add(adminRole);
            // This single commit saves the role objects and both users' role memberships,
            // including a Default role newly created by CreateDefaultRole, which does not commit
            // on its own.
            ObjectSpace.CommitChanges(); //This line persists created object(s).

        }

        /// <summary>
        /// Permissions are added only when the role is created here. An existing Default role is
        /// returned unchanged.
        /// </summary>
        PermissionPolicyRole CreateDefaultRole() {
            PermissionPolicyRole defaultRole = 
            ObjectSpace.FirstOrDefault<PermissionPolicyRole>(role => role.Name == "Default");
            if(defaultRole == null) {
                defaultRole = ObjectSpace.CreateObject<PermissionPolicyRole>();
                defaultRole.Name = "Default";

                // Users may read only their own ApplicationUser record, matched by comparing Oid
                // with the current user id.
                defaultRole.AddObjectPermissionFromLambda<ApplicationUser>(SecurityOperations.Read, cm => 
                   cm.Oid == (Guid)CurrentUserIdOperator.CurrentUserId(), SecurityPermissionState.Allow);
                defaultRole.AddNavigationPermission(@"Application/NavigationItems/Items/Default/Items/MyDetails", SecurityPermissionState.Allow);
                // The two password-related members are writable only on the user's own record.
                defaultRole.AddMemberPermissionFromLambda<ApplicationUser>(SecurityOperations.Write, "ChangePasswordOnFirstLogon", cm => 
                   cm.Oid == (Guid)CurrentUserIdOperator.CurrentUserId(), SecurityPermissionState.Allow);
                defaultRole.AddMemberPermissionFromLambda<ApplicationUser>(SecurityOperations.Write, "StoredPassword", cm => 
                    cm.Oid == (Guid)CurrentUserIdOperator.CurrentUserId(), SecurityPermissionState.Allow);
                // Role objects are denied for reading. Model difference objects, which hold stored
                // application model changes, are allowed to be read, written and created.
                defaultRole.AddTypePermissionsRecursively<PermissionPolicyRole>(SecurityOperations.Read, SecurityPermissionState.Deny);
                defaultRole.AddTypePermissionsRecursively<ModelDifference>(SecurityOperations.ReadWriteAccess, SecurityPermissionState.Allow);
                defaultRole.AddTypePermissionsRecursively<ModelDifferenceAspect>(SecurityOperations.ReadWriteAccess, SecurityPermissionState.Allow);
                defaultRole.AddTypePermissionsRecursively<ModelDifference>(SecurityOperations.Create, SecurityPermissionState.Allow);
                defaultRole.AddTypePermissionsRecursively<ModelDifferenceAspect>(SecurityOperations.Create, SecurityPermissionState.Allow);
            }
            return defaultRole;
        }

        /// <summary>
        /// Needs an XPO object space, because it reads the Session and opens a UnitOfWork on the
        /// same data layer.
        /// </summary>
        private void CreateStoredProcedures() {
            Session session = ((XPObjectSpace)this.ObjectSpace).Session;

            using (UnitOfWork unit = new UnitOfWork(session.DataLayer))
            {
                // Each key is the object name, used to find and drop the old object, and each
                // value is the full CREATE statement. Each statement is sent as its own command
                // because SQL Server requires CREATE PROCEDURE and CREATE TRIGGER to be alone in a
                // batch.
                foreach (KeyValuePair<string, string> keyValue in GetStoredProcedures())
                {
                    CheckInDataBase(session, keyValue.Key, En_SqlObjectProperty.IsProcedure);
                    unit.ExecuteNonQuery(keyValue.Value);
                }
            }
       
        }

        /// <summary>
        /// Does the same drop-then-create cycle as CreateStoredProcedures, for the scripts from
        /// GetTriggers.
        /// </summary>
        private void CreateTriggers()
        {
            Session session = ((XPObjectSpace)this.ObjectSpace).Session;

            using (UnitOfWork unit = new UnitOfWork(session.DataLayer))
            {
                foreach (KeyValuePair<string, string> keyValue in GetTriggers())
                {
                    CheckInDataBase(session, keyValue.Key, En_SqlObjectProperty.IsTrigger);
                    unit.ExecuteNonQuery(keyValue.Value);
                }
            }
        }

        private static void CheckInDataBase(Session session, string ObjName, En_SqlObjectProperty ObjProperty) 
        {
            using (UnitOfWork unit = new UnitOfWork(session.DataLayer))
            {
                string strsql = 
                    "SELECT COUNT(*) FROM dbo.sysobjects " +
                    $"WHERE id = object_id(@p0) AND  OBJECTPROPERTY(id, N'{Helper.GetEnumString(ObjProperty)}') = 1 ";

                // COUNT(*) returns an int, so the scalar result is unboxed directly.
                if ((int)unit.ExecuteScalar(strsql, new QueryParameterCollection(new OperandValue(ObjName))) > 0)
                {
                    // Brackets quote the name, and any closing bracket inside it is doubled. For
                    // example, a]b becomes [a]]b].
                    string quotedName = "[" + ObjName.Replace("]", "]]") + "]";

                    // Chooses the DROP form that matches the object kind. Scalar and table
                    // functions both use DROP FUNCTION.
                    switch (ObjProperty)
                    {
                        case En_SqlObjectProperty.IsProcedure:
                            strsql = "DROP PROCEDURE " + quotedName;
                            break;
                        case En_SqlObjectProperty.IsTrigger:
                            strsql = "DROP TRIGGER " + quotedName;
                            break;
                        case En_SqlObjectProperty.IsUserTable:
                            strsql = "DROP TABLE " + quotedName;
                            break;
                        case En_SqlObjectProperty.IsView:
                            strsql = "DROP VIEW " + quotedName;
                            break;
                        case En_SqlObjectProperty.IsScalarFunction:
                            strsql = "DROP FUNCTION " + quotedName;
                            break;
                        case En_SqlObjectProperty.IsTableFunction:
                            strsql = "DROP FUNCTION " + quotedName;
                            break;
                    }

                    // The drop runs in the check's own UnitOfWork, before the caller executes the
                    // new CREATE script.
                    unit.ExecuteNonQuery(strsql);
                }
            }
            
        }

        /// <summary>
        /// Maps procedure names to their CREATE scripts. The names must match the names inside the
        /// scripts, or the drop step looks for the wrong object.
        /// </summary>
        public static Dictionary<string, string> GetStoredProcedures()
        {
            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>
            {
                { "FENVOTRO_AsrStkIdSel2" , FENVOTRO_AsrStkIdSel2()},
                { "FENVOTRO_EvrDel" , FENVOTRO_EvrDel()},
                { "FENVOTRO_GetAsrDet" , FENVOTRO_GetAsrDet()},
                { "FENVOTRO_GetEvrNum" , FENVOTRO_GetEvrNum()},
                { "FENVOTRO_GetFiyatKod" , FENVOTRO_GetFiyatKod()},
                { "FENVOTRO_GetFiyat" , FENVOTRO_GetFiyat()},
                { "FENVOTRO_GetSatStok" , FENVOTRO_GetSatStok()},
                { "FENVOTRO_GetBarData" , FENVOTRO_GetBarData()},
                { "FENVOTRO_JoinEvrSatir" , FENVOTRO_JoinEvrSatir()}
            };

            return keyValuePairs;
        }

        /// <summary>
        /// Maps trigger names to their CREATE scripts, with the same naming rule as
        /// GetStoredProcedures.
        /// </summary>
        public static Dictionary<string,string> GetTriggers()
        {
            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>
            {
                { "FENVOTRO_EvrObj_Upd" , FENVOTRO_EvrObj_Upd()},
                { "FENVOTRO_EvrEk_Upd" , FENVOTRO_EvrEk_Upd()}
            };

            return keyValuePairs;
        }

        private static string FENVOTRO_JoinEvrSatir() => @"CREATE PROCEDURE [dbo].[FENVOTRO_JoinEvrSatir] 
@EvrIdent int
with encryption as

declare 
@SthIdent int,
@RptSthIdent int

delete from BedenHareket where BdnIdent in (select SthIdent from StokHareket where SthEvrIdent=@EvrIdent) and BdnStatu='X'
delete from StokHareket where SthEvrIdent=@EvrIdent and SthStatu='X'

declare CursorSatir cursor for 
select * from 
(
select SthIdent,RptSthIdent=(
Select top 1 SthIdent from StokHareket x 
where x.SthEvrIdent=a.SthEvrIdent 
and x.SthStok=a.SthStok
and x.SthDvzId=a.SthDvzId
and x.SthFytTip=a.SthFytTip
and x.SthDvzFiyat=a.SthDvzFiyat
and x.SthKdvOran=a.SthKdvOran
and x.SthStatu='A'
and x.SthIdent>a.SthIdent
order by x.SthIdent) 
from StokHareket a where SthEvrIdent=@EvrIdent 
) x
where RptSthIdent is not null
order by RptSthIdent desc

open CursorSatir
fetch from CursorSatir into @SthIdent,@RptSthIdent
while @@FETCH_STATUS=0
begin

update a set BdnMiktar+=isnull((select BdnMiktar from BedenHareket x where BdnIdent=@RptSthIdent and x.BdnDik=a.BdnDik and x.BdnYat=a.BdnYat and x.BdnStatu='A'),0)
from BedenHareket a where BdnIdent=@SthIdent

update a set BdnIdent=@SthIdent
from BedenHareket a where BdnIdent=@RptSthIdent and BdnStatu='A'
and not exists(select * from BedenHareket x where x.BdnIdent=@SthIdent and x.BdnDik=a.BdnDik and x.BdnYat=a.BdnYat)

delete from BedenHareket where BdnIdent=@RptSthIdent

update a Set 
SthMiktar+=(select SthMiktar from StokHareket where SthIdent=@RptSthIdent),
SthYrlNetTut+=(select SthYrlNetTut from StokHareket where SthIdent=@RptSthIdent)
from StokHareket a
where a.SthIdent=@SthIdent

delete from StokHareket where SthIdent=@RptSthIdent

fetch next from CursorSatir into @SthIdent,@RptSthIdent
end
close CursorSatir
deallocate CursorSatir
";
        private static string FENVOTRO_AsrStkIdSel2() => "CREATE PROCEDURE [dbo].[FENVOTRO_AsrStkIdSel2]\r\n" +
"@StokId int\r\n\r\n" +
"with encryption as\r\n\r\n" +
"select \r\n" +
"distinct(MxeStkId) as AsrStkId, \r\n" +
"AsrKod=StokKod, \r\n" +
"AsrNam=StokNam \r\n" +
"from \r\n" +
"Stoklar a\r\n" +
"join StkMixEvr b on a.StokIdent = b.MxeStkId \r\n" +
"join StkMixDet c on b.MxeIdent = c.MxdEvrId\r\n" +
"where c.MxdStkId = @StokId\r\n" +
"order by StokKod desc";
        private static string FENVOTRO_EvrDel() => @"CREATE PROCEDURE [dbo].[FENVOTRO_EvrDel]
 @EvrIdent int,
 @Sebp char(15),
 @User varchar(15),
 @EvrOldCarId int,
 @EvrOldSezn char(15),
 @EvrOldDoviz char(15),
 @EvrOldBrut money,
 @EvrOldOde char(15),
 @EvrOldKur dec(19,6),
 @EvrOldTarih datetime,
 @EvrDelUsr varchar(15)

with encryption as

declare @result int
set @result=0
exec I_OdeDel @EvrIdent,@result output
--exec I_EvrSthDel @EvrIdent,@result output
exec I_EvrSthDelPas @EvrIdent,@Sebp,@User,@result output
exec I_EvrCrhDel @EvrIdent,@Sebp,@User,@result output
exec I_KdvDel @EvrIdent,@result output
exec I_StkBoxRem @EvrIdent,@result output
exec I_StkMixHarEvrDel @EvrIdent,@result output
exec I_EvrPas @EvrIdent,@Sebp,@User,@result output
exec I_EvrDetailedLogDel @EvrIdent,@EvrOldCarId,@EvrOldSezn,@EvrOldDoviz,@EvrOldBrut,@EvrOldOde,@EvrOldKur,@EvrOldTarih,@EvrDelUsr

";
        private static string FENVOTRO_GetAsrDet() => @"CREATE PROCEDURE [dbo].[FENVOTRO_GetAsrDet]
 @AsrStkId int

with encryption as

select
 StkBar=(select BarCode from StokBarKod where BarStkIdent=MxdStkId and BarStkYat=MxbYat and BarStkDik=MxbDik), 
 StkYatay=rtrim(MxbYat),
 StkDikey=rtrim(MxbDik),
 StkMikAsr=MxbMiktar
from StkMixEvr a
join StkMixDet b on a.MxeIdent = b.MxdEvrId
join StkMixBdn c on b.MxdIdent = c.MxbIdent
right join BedenDet d on (b.MxdStkId = d.StokIdent and c.MxbYat = d.BedenYat and c.MxbDik = d.BedenDik)
where MxeStkId = @AsrStkId And MxeTekSat=1
";
        /// <summary>
        /// Reads the StokTip of the barcode's stock. Type 1 returns that barcode's own stock and
        /// size with quantity 1. Any other value, including NULL for an unknown barcode, expands
        /// the mix rows whose MxeStkId is the barcode's stock. For an unknown barcode that
        /// comparison is with NULL, so no rows are returned.
        /// </summary>
        private static string FENVOTRO_GetBarData() => @"CREATE PROCEDURE [dbo].[FENVOTRO_GetBarData]
 @BarCode varchar(30)

with encryption as

begin

	declare @StkTip int
	set @StkTip=(select StokTip=(select StokTip from Stoklar where StokIdent=BarStkIdent) from StokBarKod where BarCode = @BarCode)
 
	if @StkTip=1
	begin
		select BarStkIdent,BarStkYat,BarStkDik,Miktar=1
		from StokBarKod
		where BarCode = @BarCode
	end
	else
	begin
		select b.MxdStkId,c.MxbYat, c.MxbDik ,c.MxbMiktar
		from StkMixEvr a 
		join StkMixDet b on a.MxeIdent = b.MxdEvrId 
		join StkMixBdn c on b.MxdIdent = c.MxbIdent 
		where a.MxeStkId = (select BarStkIdent from StokBarKod where BarCode = @BarCode)
	end

end";
        /// <summary>
        /// Takes the value reported by I_EvrMax for the type and passes it through
        /// dbo.I_IncrementTxt with width 10. The result is returned both as the output parameter
        /// and as a one-row result set.
        /// </summary>
        private static string FENVOTRO_GetEvrNum() => @"CREATE PROCEDURE [dbo].[FENVOTRO_GetEvrNum]
 @Tip tinyint,
 @Rslt char(10) output

with encryption as

exec I_EvrMax @Tip,@Rslt output
set @Rslt= dbo.I_IncrementTxt(@Rslt,10)
select @Rslt
";
        /// <summary>
        /// Returns eight rows, FytNo 1 to 8, one for each name and currency slot in the FiyatKod
        /// row with FytIdent 1. An empty currency falls back to the local currency (DvzYerel=1).
        /// The result columns take their names from the first select: FytNo, FytNam1 and FytDvzId1.
        /// </summary>
        private static string FENVOTRO_GetFiyatKod() => @"CREATE PROCEDURE [dbo].[FENVOTRO_GetFiyatKod]

with encryption as

select FytNo=1,FytNam1,FytDvzId1=ISNULL(FytDvzId1,(SELECT DvzIdent from Dovizler where DvzYerel=1)) from FiyatKod where FytIdent=1 union all
select FytNo=2,FytNam2,FytDvzId2=ISNULL(FytDvzId2,(SELECT DvzIdent from Dovizler where DvzYerel=1)) from FiyatKod where FytIdent=1 union all
select FytNo=3,FytNam3,FytDvzId3=ISNULL(FytDvzId3,(SELECT DvzIdent from Dovizler where DvzYerel=1)) from FiyatKod where FytIdent=1 union all
select FytNo=4,FytNam4,FytDvzId4=ISNULL(FytDvzId4,(SELECT DvzIdent from Dovizler where DvzYerel=1)) from FiyatKod where FytIdent=1 union all
select FytNo=5,FytNam5,FytDvzId5=ISNULL(FytDvzId5,(SELECT DvzIdent from Dovizler where DvzYerel=1)) from FiyatKod where FytIdent=1 union all
select FytNo=6,FytNam6,FytDvzId6=ISNULL(FytDvzId6,(SELECT DvzIdent from Dovizler where DvzYerel=1)) from FiyatKod where FytIdent=1 union all
select FytNo=7,FytNam7,FytDvzId7=ISNULL(FytDvzId7,(SELECT DvzIdent from Dovizler where DvzYerel=1)) from FiyatKod where FytIdent=1 union all
select FytNo=8,FytNam8,FytDvzId8=ISNULL(FytDvzId8,(SELECT DvzIdent from Dovizler where DvzYerel=1)) from FiyatKod where FytIdent=1

";
        /// <summary>
        /// Gets the price number, discount and base price through I_ procedures. When the customer
        /// has CariFytIdn, it adjusts the price and sets FytNo to 9. With a price of 100 and
        /// FycOran 20, type 0 gives 80, type 1 gives 100-2000/120=83.33, and type 2 gives 120. With
        /// factor 5, 83.33 rounds to 85 and truncates to 80. The complete mode (type 2) gives 85,
        /// and an exact multiple such as 80 moves up a full step to 85.
        /// </summary>
        private static string FENVOTRO_GetFiyat() => @"CREATE PROCEDURE [dbo].[FENVOTRO_GetFiyat]
 @CariId int,
 @StokId int,
 @SznKod nvarchar(15),
 @OdmKod nvarchar(15),
 @FytNo int output,
 @DvzIdn int output,
 @DvzKod nvarchar(6) output,
 @Fiyat money output,
 @CalcFiyat float output,
 @StokIsk float output

with encryption as

declare 
@CariKod nvarchar(22),
@CariFytIdn int,
@StokKod nvarchar(22),
@CariIsk float,
@FycTip tinyint,--FycTip 0-İndirim  1-Kar Marjı ((Fiyat * Kar Oranı) / (100 + Kar Oranı) ) 2-Zam (Fiyat * ((100 + Kar Oranı)/100)),
@FycOran dec(9,2),
@FycRndTip tinyint,--FycRndTip 0-Yuvarla 1-Kes 2-Tamamla
@FycFactor money,
@FiyatKod varchar(15)

set @CariKod=(select CariKod from Cariler where CariIdent=@CariId)
set @StokKod=(Select StokKod from Stoklar where StokIdent=@StokId)
set @CariFytIdn=(select CariFytIdn from Cariler where CariIdent=@CariId)


exec I_CariIsk @CariId,@CariIsk output
exec I_GetCOS_F @CariKod,'','',@StokKod,@FytNo output
exec I_GetCOS_I @CariKod,'','',@StokKod,@StokIsk output
exec I_GetFiyat @StokId,@FytNo,@Fiyat output
set @CalcFiyat=@Fiyat

select @DvzKod=b.DvzKod,@DvzIdn=b.DvzIdent 
from FiyatKodList a join Dovizler b on a.FytDvzId=b.DvzIdent 
where FytNo=@FytNo

if @CariFytIdn is not null
begin
	declare @FycKod varchar(15)
	declare @FycNam varchar(60)
	exec I_GetFyc_All @CariId,@FycKod output,@FycNam output,@FycTip output,@FycOran output,@FycRndTip output,@FycFactor output

	if @FycTip=0
		set @CalcFiyat=@Fiyat*(100-@FycOran)/100
	if @FycTip=1
		set @CalcFiyat=@Fiyat-(@Fiyat*@FycOran)/(100+@FycOran)
	if @FycTip=2
		set @CalcFiyat=@Fiyat*((100+@FycOran)/100)

	if @FycRndTip=0
		set @CalcFiyat=round(@CalcFiyat/@FycFactor,0)*@FycFactor
	if @FycRndTip=1
		set @CalcFiyat=floor(@CalcFiyat/@FycFactor)*@FycFactor
	if @FycRndTip=2
		set @CalcFiyat=case when ceiling(@CalcFiyat/@FycFactor)=@CalcFiyat/@FycFactor 
							then ((@CalcFiyat/@FycFactor)*@FycFactor)+@FycFactor
							else ceiling(@CalcFiyat/@FycFactor)*@FycFactor end
	set @FytNo=9
end

select FytNo=@FytNo,DvzKod=@DvzKod,DvzIdent=@DvzIdn,Fiyat=@Fiyat,CalcFiyat=@CalcFiyat,StokIsk=@StokIsk
";
        private static string FENVOTRO_GetSatStok() => @"CREATE PROCEDURE [dbo].[FENVOTRO_GetSatStok]
 @Stok int,
 @Depo int,
 @Sezon char(15)

with encryption as

set @Sezon=(select top 1 SznKod from Sezonlar order by SznKod desc)
 create table #B (Yat varchar(8), Dik varchar(8), Mik dec(15,4))
if (@Depo is null)
  begin
  insert into #B (Yat, Dik, Mik)
  select BozYatay, BozDikey, sum(BozMiktar) from BednOzet
  where BozStokId=@Stok and BozCariId is null and BozType in (0) group by BozYatay, BozDikey

  insert into #B (Yat, Dik, Mik)
  select BdnYat, BdnDik, sum(BdnPolarity*BdnIslPolarity*BdnMiktar) from BedenHareket_Pnd
  where BdnStok=@Stok and BdnMiktType in (0) group by BdnYat, BdnDik
 
  insert into #B (Yat, Dik, Mik)
  select BezYatay, BezDikey, TopMiktar=sum(BezMiktar)
  from BednSezn left outer join Sezonlar on (SznIdent=BezSeznId)
  where BezStokId=@Stok and BezType>0 and BezMiktar!=0
  AND ((@Sezon is null and SznKod is null) or (@Sezon is not null and (BezSeznId is null or SznKod<=@Sezon)))
  group by BezYatay, BezDikey
  end 
  else
  begin
  insert into #B (Yat, Dik, Mik)
  select BozYatay, BozDikey, sum(BozMiktar) from BednOzet
  where BozStokId=@Stok and BozCariId=@Depo and BozType in (0) group by BozYatay, BozDikey
  
  insert into #B (Yat, Dik, Mik)
  select BdnYat, BdnDik, sum(BdnPolarity*BdnIslPolarity*BdnMiktar) from BedenHareket_Pnd
  where BdnStok=@Stok and BdnDepo=@Depo and BdnMiktType in (0) group by BdnYat, BdnDik
 
  insert into #B (Yat, Dik, Mik)
  select BezYatay, BezDikey, TopMiktar=sum(BezMiktar)
  from BednSezn left outer join Sezonlar on (SznIdent=BezSeznId)
  where BezStokId=@Stok and BezType>0 and BezMiktar!=0
  AND ((@Sezon is null and SznKod is null) or (@Sezon is not null and (BezSeznId is null or SznKod<=@Sezon)))
  AND isnull(BezCariId,0)=@Depo
  group by BezYatay, BezDikey 
 end
  
  select Yat, Dik, Miktar=Sum(Mik) from #B group by Yat, Dik
";
        /// <summary>
        /// For each inserted Evrak row with EvrTip 1, 2 or 3, sets ObjectType to the XPObjectType
        /// OID of OnSiparis, SatisSiparis or SevkEmri. XPO uses that column to load the matching
        /// subclass. A cursor is used so that multi-row inserts are handled row by row.
        /// </summary>
        private static string FENVOTRO_EvrObj_Upd() => @"CREATE TRIGGER [dbo].[FENVOTRO_EvrObj_Upd] on Evrak
with encryption 
for insert as
begin
 Declare @Idn int
 Declare @Tip int
 Declare @ObjTip int

 declare K_B cursor local fast_forward for
 select EvrIdent,EvrTip from inserted where EvrTip in (1,2,3)
 open K_B
 fetch next from K_B into @Idn,@Tip
 while @@fetch_status=0
 begin

 set @ObjTip=case @Tip 
			 when 1 then (Select OID from XPObjectType Where TypeName ='FENVOTRO.Module.BusinessObjects.OnSiparis')
			 when 2 then (Select OID from XPObjectType Where TypeName ='FENVOTRO.Module.BusinessObjects.SatisSiparis')
			 when 3 then (Select OID from XPObjectType Where TypeName ='FENVOTRO.Module.BusinessObjects.SevkEmri')
			 end
 update Evrak
 set ObjectType=@ObjTip
 where EvrIdent=@Idn

 
 fetch next from K_B into @Idn,@Tip
 end
 close K_B
 deallocate K_B
end
";
        /// <summary>
        /// After an insert or update on EvrakEk, copies EvrIdent into SevkHazIdn for rows whose
        /// Evrak has EvrTip 3, skipping EvrIdent 0.
        /// </summary>
        private static string FENVOTRO_EvrEk_Upd() => @"CREATE TRIGGER [dbo].[FENVOTRO_EvrEk_Upd] on EvrakEk
with encryption 


after update,insert
as

update EvrakEk set SevkHazIdn=EvrIdent
where EvrIdent in (select a.EvrIdent from inserted a join Evrak b On a.EvrIdent=b.EvrIdent where b.EvrTip = 3)
and EvrIdent <> 0
";
    }
}
