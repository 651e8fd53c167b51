// Stand-in for the stored procedures and triggers of SQL Server: SQLite cannot run T-SQL, so each FENVOTRO_* procedure
// and trigger is C# written from its T-SQL text in DatabaseUpdate/Updater.cs, and each procedure of the older ERP (I_*, D_*)
// is C# written from what its callers pass and read. All of them work on the tables of the database.
using System.Globalization;

namespace DevExpress.Xpo.DB
{
    /// <summary>
    /// Register fills the name-keyed table SqliteDataLayer.Procedures with delegates that read a
    /// SprocCall's named parameters and write their results back into it or hand rows to Select. It
    /// also fills SqliteDataLayer.Triggers with per-table callbacks that receive the affected keys.
    /// Exec lets one procedure run another through that same table, on a fresh SprocCall that
    /// shares the caller's database and session, so FENVOTRO_GetFiyat and FENVOTRO_EvrDel are built
    /// from the older ERP's procedures. Upsert updates or inserts a row keyed by EvrIdent, then
    /// fires that table's triggers itself, passing whether the row was inserted. These names are
    /// present in those tables only after Register has run.
    /// </summary>
    public static class SqlServerProcedures
    {
        static SprocCall Exec(SprocCall caller, string name, params (string, object)[] args)
        {
            var call = new SprocCall(caller.Db, caller.Session, args);
            SqliteDataLayer.Procedures[name](call);
            return call;
        }

        static double? Number(object v) => v == null ? null : Convert.ToDouble(v, CultureInfo.InvariantCulture);

        /// <summary>dbo.I_IncrementTxt: the text's trailing number plus one, zero-padded to the length.</summary>
        public static string IncrementTxt(string text, int length)
        {
            text = (text ?? "").Trim();
            int i = text.Length;
            while (i > 0 && char.IsDigit(text[i - 1])) i--;
            long next = (i == text.Length ? 0 : long.Parse(text.Substring(i), CultureInfo.InvariantCulture)) + 1;
            return text.Substring(0, i) + next.ToString(CultureInfo.InvariantCulture).PadLeft(length - i, '0');
        }

        static void Upsert(SqliteDataLayer db, string table, object key, params (string column, object value)[] values)
        {
            bool exists = db.Scalar($"SELECT COUNT(*) FROM {table} WHERE EvrIdent = @k", ("@k", key)) is int n && n > 0;
            var parameters = values.Select((v, i) => ("@v" + i, v.value)).Append(("@k", key)).ToArray();
            if (exists) db.Run($"UPDATE {table} SET {string.Join(", ", values.Select((v, i) => v.column + " = @v" + i))} WHERE EvrIdent = @k", parameters);
            else db.Run($"INSERT INTO {table} (EvrIdent{string.Concat(values.Select(v => ", " + v.column))}) VALUES (@k{string.Concat(values.Select((v, i) => ", @v" + i))})", parameters);
            db.FireTriggers(table, new List<object> { key }, !exists);
        }

        public static void Register()
        {
            var p = SqliteDataLayer.Procedures;

            // ---- the older ERP's procedures ----
            p["I_EvrMax"] = c => c["Rslt"] = c.Db.Scalar("SELECT MAX(EvrNum) FROM Evrak WHERE EvrTip = @t", ("@t", c["Tip"]));
            p["I_CariIsk"] = c =>
            {
                c["CariIsk"] = c.Db.Scalar("SELECT IFNULL(CariIsk, 0) FROM Cariler WHERE CariIdent = @c", ("@c", c["CariId"])) ?? 0;
                c.Select(c["CariIsk"]);
            };
            const string cos = "FROM CariOzelSart WHERE CosCariKod = @c AND CosStokKod IN (@s, '') ORDER BY CosStokKod DESC LIMIT 1";
            p["I_GetCOS_F"] = c => c["FytNo"] = c.Db.Scalar("SELECT CosFytNo " + cos, ("@c", c["CariKod"]), ("@s", c["StokKod"]));
            p["I_GetCOS_I"] = c => c["StokIsk"] = c.Db.Scalar("SELECT CosIsk " + cos, ("@c", c["CariKod"]), ("@s", c["StokKod"]));
            p["I_GetFiyat"] = c => c["Fiyat"] = c["FytNo"] is int no && no >= 1 && no <= 8
                ? c.Db.Scalar($"SELECT StokFiyat{no} FROM FiyatDetay WHERE StokIdent = @s", ("@s", c["StokId"])) : null;
            p["I_GetFyc_All"] = c =>
            {
                var row = c.Db.Query("SELECT FycKod, FycNam, FycTip, FycOran, FycRndTip, FycFactor FROM FiyatCarpan f JOIN Cariler a ON a.CariFytIdn = f.FycIdent WHERE a.CariIdent = @c", ("@c", c["CariId"])).FirstOrDefault();
                foreach (string name in new[] { "FycKod", "FycNam", "FycTip", "FycOran", "FycRndTip", "FycFactor" }) c[name] = row?[name];
            };
            p["I_KdvIns"] = c =>
            {
                if (c.Db.Run("UPDATE EvrakKdv SET Calc = Calc + @c, Tutr = Tutr + @t WHERE EvrIdent = @e AND Oran = @o", ("@c", c["Calc"]), ("@t", c["Tutr"]), ("@e", c["EvrId"]), ("@o", c["Oran"])) == 0)
                    c.Db.Run("INSERT INTO EvrakKdv (EvrIdent, Oran, Calc, Tutr, Modf) VALUES (@e, @o, @c, @t, @m)", ("@e", c["EvrId"]), ("@o", c["Oran"]), ("@c", c["Calc"]), ("@t", c["Tutr"]), ("@m", c["Modf"]));
            };
            p["I_EvrEkUpd"] = c => Upsert(c.Db, "EvrakEk", c["Idn"], ("EvrEkNum", c["Num"]), ("EvrEkIlk", c["Ilk"]), ("EvrEkSon", c["Son"]), ("EvrEkOnc", c["Onc"]), ("EvrEkBlk", c["Blk"]), ("EvrEkEDI", c["EDI"]), ("EvrEkWeb", c["Web"]));
            p["I_EvrSumUpd"] = c =>
            {
                var sums = c.Db.Query("SELECT IFNULL(SUM(SthMiktar), 0) AS m, IFNULL(SUM(SthYrlNetTut), 0) AS t FROM StokHareket WHERE SthEvrIdent = @e AND SthStatu = 'A' AND GCRecord IS NULL", ("@e", c["Idn"]))[0];
                var values = new[] { "Sigorta", "Nakliye", "NakKdvKod", "NakKdv", "NakKdvOrn", "MsrTop", "MsrTopKdv", "MsrCar", "MsrCarKdv", "MsrMal", "MsrMalKdv" }.Select(n => (n, c[n]));
                Upsert(c.Db, "EvrakSum", c["Idn"], values.Append(("SumMiktar", sums["m"])).Append(("SumTutar", sums["t"])).ToArray());
            };
            p["D_NamDetIns"] = c => c.Db.Run("INSERT INTO StokNameDet (TheIdent, TheTip, TheSira, TheKod, TheGenel) VALUES (@i, @t, @s, @k, @g)",
                ("@i", c["TheId"]), ("@t", c["TheTip"]), ("@s", c["TheSira"]), ("@k", c["TheKod"]), ("@g", c["TheGenel"]));
            p["I_OdeDel"] = c => c.Db.Run("DELETE FROM OdemeHareket WHERE OdhEvrIdent = @e", ("@e", c["EvrIdent"]));
            p["I_EvrSthDelPas"] = c =>
            {
                c.Db.Run("UPDATE BedenHareket SET BdnStatu = 'X' WHERE BdnIdent IN (SELECT SthIdent FROM StokHareket WHERE SthEvrIdent = @e)", ("@e", c["EvrIdent"]));
                c.Db.Run("UPDATE StokHareket SET SthStatu = 'X', SthDelUsr = @u WHERE SthEvrIdent = @e", ("@e", c["EvrIdent"]), ("@u", c["User"]));
            };
            p["I_EvrCrhDel"] = c => c.Db.Run("UPDATE CariHareket SET CrhStatu = 'X', CrhSebp = @s, CrhDelUsr = @u WHERE CrhEvrIdent = @e", ("@e", c["EvrIdent"]), ("@s", c["Sebp"]), ("@u", c["User"]));
            p["I_KdvDel"] = c => c.Db.Run("DELETE FROM EvrakKdv WHERE EvrIdent = @e", ("@e", c["EvrIdent"]));
            p["I_StkBoxRem"] = c => c.Db.Run("DELETE FROM StkBoxHareket WHERE BoxEvrIdent = @e", ("@e", c["EvrIdent"]));
            p["I_StkMixHarEvrDel"] = c => c.Db.Run("DELETE FROM StkMixHareket WHERE MxhEvrIdent = @e", ("@e", c["EvrIdent"]));
            p["I_EvrPas"] = c => c.Db.Run("UPDATE Evrak SET EvrStatu = 'X', EvrDelUsr = @u WHERE EvrIdent = @e", ("@e", c["EvrIdent"]), ("@u", c["User"]));
            p["I_EvrDetailedLogDel"] = c => c.Db.Run("INSERT INTO EvrakLog VALUES (@e, @c, @s, @d, @b, @o, @k, @t, @u, @n)",
                ("@e", c["EvrIdent"]), ("@c", c["EvrOldCarId"]), ("@s", c["EvrOldSezn"]), ("@d", c["EvrOldDoviz"]), ("@b", c["EvrOldBrut"]),
                ("@o", c["EvrOldOde"]), ("@k", c["EvrOldKur"]), ("@t", c["EvrOldTarih"]), ("@u", c["EvrDelUsr"]), ("@n", DateTime.Now));

            // ---- FENVOTRO_* procedures, from their T-SQL in DatabaseUpdate/Updater.cs ----
            p["FENVOTRO_GetEvrNum"] = c =>
            {
                object max = Exec(c, "I_EvrMax", ("Tip", c["Tip"]), ("Rslt", c["Rslt"]))["Rslt"];
                c["Rslt"] = IncrementTxt(max as string, 10);
                c.Select(c["Rslt"]);
            };
            p["FENVOTRO_AsrStkIdSel2"] = c => c.Select(c.Db.Select(
                "SELECT DISTINCT MxeStkId AS AsrStkId, StokKod AS AsrKod, StokNam AS AsrNam FROM Stoklar a JOIN StkMixEvr b ON a.StokIdent = b.MxeStkId " +
                "JOIN StkMixDet c ON b.MxeIdent = c.MxdEvrId WHERE c.MxdStkId = @StokId ORDER BY StokKod DESC", ("@StokId", c["StokId"])));
            p["FENVOTRO_GetAsrDet"] = c => c.Select(c.Db.Select(
                "SELECT (SELECT BarCode FROM StokBarKod WHERE BarStkIdent = MxdStkId AND BarStkYat = MxbYat AND BarStkDik = MxbDik) AS StkBar, " +
                "rtrim(MxbYat) AS StkYatay, rtrim(MxbDik) AS StkDikey, MxbMiktar AS StkMikAsr FROM StkMixEvr a JOIN StkMixDet b ON a.MxeIdent = b.MxdEvrId " +
                "JOIN StkMixBdn c ON b.MxdIdent = c.MxbIdent RIGHT JOIN BedenDet d ON (b.MxdStkId = d.StokIdent AND c.MxbYat = d.BedenYat AND c.MxbDik = d.BedenDik) " +
                "WHERE MxeStkId = @AsrStkId AND MxeTekSat = 1", ("@AsrStkId", c["AsrStkId"])));
            p["FENVOTRO_GetBarData"] = c =>
            {
                object stkTip = c.Db.Scalar("SELECT (SELECT StokTip FROM Stoklar WHERE StokIdent = BarStkIdent) FROM StokBarKod WHERE BarCode = @b", ("@b", c["BarCode"]));
                c.Select(c.Db.Select(Equals(stkTip, 1)
                    ? "SELECT BarStkIdent, BarStkYat, BarStkDik, 1 AS Miktar FROM StokBarKod WHERE BarCode = @b"
                    : "SELECT b.MxdStkId, c.MxbYat, c.MxbDik, c.MxbMiktar FROM StkMixEvr a JOIN StkMixDet b ON a.MxeIdent = b.MxdEvrId JOIN StkMixBdn c ON b.MxdIdent = c.MxbIdent " +
                      "WHERE a.MxeStkId = (SELECT BarStkIdent FROM StokBarKod WHERE BarCode = @b)", ("@b", c["BarCode"])));
            };
            p["FENVOTRO_GetSatStok"] = c =>
            {
                c["Sezon"] = c.Db.Scalar("SELECT SznKod FROM Sezonlar ORDER BY SznKod DESC LIMIT 1");
                bool all = c["Depo"] == null;
                c.Select(c.Db.Select(
                    "SELECT Yat, Dik, SUM(Mik) AS Miktar FROM (" +
                    $"SELECT BozYatay AS Yat, BozDikey AS Dik, SUM(BozMiktar) AS Mik FROM BednOzet WHERE BozStokId = @s AND {(all ? "BozCariId IS NULL" : "BozCariId = @d")} AND BozType IN (0) GROUP BY BozYatay, BozDikey " +
                    $"UNION ALL SELECT BdnYat, BdnDik, SUM(BdnPolarity * BdnIslPolarity * BdnMiktar) FROM BedenHareket_Pnd WHERE BdnStok = @s{(all ? "" : " AND BdnDepo = @d")} AND BdnMiktType IN (0) GROUP BY BdnYat, BdnDik " +
                    "UNION ALL SELECT BezYatay, BezDikey, SUM(BezMiktar) FROM BednSezn LEFT OUTER JOIN Sezonlar ON (SznIdent = BezSeznId) WHERE BezStokId = @s AND BezType > 0 AND BezMiktar != 0 " +
                    $"AND ((@z IS NULL AND SznKod IS NULL) OR (@z IS NOT NULL AND (BezSeznId IS NULL OR SznKod <= @z))){(all ? "" : " AND IFNULL(BezCariId, 0) = @d")} GROUP BY BezYatay, BezDikey" +
                    ") GROUP BY Yat, Dik", ("@s", c["Stok"]), ("@d", c["Depo"]), ("@z", c["Sezon"])));
            };
            p["FENVOTRO_GetFiyatKod"] = c => c.Select(c.Db.Select(string.Join(" UNION ALL ", Enumerable.Range(1, 8).Select(n =>
                $"SELECT {n} AS FytNo, FytNam{n}, IFNULL(FytDvzId{n}, (SELECT DvzIdent FROM Dovizler WHERE DvzYerel = 1)) AS FytDvzId{n} FROM FiyatKod WHERE FytIdent = 1"))));
            p["FENVOTRO_GetFiyat"] = c =>
            {
                object cariKod = c.Db.Scalar("SELECT CariKod FROM Cariler WHERE CariIdent = @c", ("@c", c["CariId"]));
                object stokKod = c.Db.Scalar("SELECT StokKod FROM Stoklar WHERE StokIdent = @s", ("@s", c["StokId"]));
                object cariFytIdn = c.Db.Scalar("SELECT CariFytIdn FROM Cariler WHERE CariIdent = @c", ("@c", c["CariId"]));
                Exec(c, "I_CariIsk", ("CariId", c["CariId"]), ("CariIsk", null));
                c["FytNo"] = Exec(c, "I_GetCOS_F", ("CariKod", cariKod), ("", ""), ("", ""), ("StokKod", stokKod), ("FytNo", c["FytNo"]))["FytNo"];
                c["StokIsk"] = Exec(c, "I_GetCOS_I", ("CariKod", cariKod), ("", ""), ("", ""), ("StokKod", stokKod), ("StokIsk", c["StokIsk"]))["StokIsk"];
                c["Fiyat"] = Exec(c, "I_GetFiyat", ("StokId", c["StokId"]), ("FytNo", c["FytNo"]), ("Fiyat", c["Fiyat"]))["Fiyat"];
                double? calc = Number(c["Fiyat"]);
                var dvz = c.Db.Query("SELECT b.DvzKod, b.DvzIdent FROM FiyatKodList a JOIN Dovizler b ON a.FytDvzId = b.DvzIdent WHERE FytNo = @n", ("@n", c["FytNo"])).FirstOrDefault();
                if (dvz != null) { c["DvzKod"] = dvz["DvzKod"]; c["DvzIdn"] = dvz["DvzIdent"]; }
                if (cariFytIdn != null)
                {
                    SprocCall fyc = Exec(c, "I_GetFyc_All", ("CariId", c["CariId"]), ("FycKod", null), ("FycNam", null), ("FycTip", null), ("FycOran", null), ("FycRndTip", null), ("FycFactor", null));
                    double? fiyat = Number(c["Fiyat"]), oran = Number(fyc["FycOran"]), factor = Number(fyc["FycFactor"]);
                    if (Equals(fyc["FycTip"], 0)) calc = fiyat * (100 - oran) / 100;
                    if (Equals(fyc["FycTip"], 1)) calc = fiyat - (fiyat * oran) / (100 + oran);
                    if (Equals(fyc["FycTip"], 2)) calc = fiyat * ((100 + oran) / 100);
                    if (Equals(fyc["FycRndTip"], 0)) calc = Math.Round((calc / factor) ?? 0, MidpointRounding.AwayFromZero) * factor;
                    if (Equals(fyc["FycRndTip"], 1)) calc = Math.Floor((calc / factor) ?? 0) * factor;
                    if (Equals(fyc["FycRndTip"], 2)) calc = Math.Ceiling((calc / factor) ?? 0) == calc / factor ? ((calc / factor) * factor) + factor : Math.Ceiling((calc / factor) ?? 0) * factor;
                    c["FytNo"] = 9;
                }
                c["CalcFiyat"] = calc;
                c.Select(c["FytNo"], c["DvzKod"], c["DvzIdn"], c["Fiyat"], calc, c["StokIsk"]);
            };
            p["FENVOTRO_JoinEvrSatir"] = c =>
            {
                var e = ("@e", c["EvrIdent"]);
                c.Db.Run("DELETE FROM BedenHareket WHERE BdnIdent IN (SELECT SthIdent FROM StokHareket WHERE SthEvrIdent = @e) AND BdnStatu = 'X'", e);
                c.Db.Run("DELETE FROM StokHareket WHERE SthEvrIdent = @e AND SthStatu = 'X'", e);
                var pairs = c.Db.Query("SELECT * FROM (SELECT SthIdent, (SELECT SthIdent FROM StokHareket x WHERE x.SthEvrIdent = a.SthEvrIdent AND x.SthStok = a.SthStok " +
                    "AND x.SthDvzId = a.SthDvzId AND x.SthFytTip = a.SthFytTip AND x.SthDvzFiyat = a.SthDvzFiyat AND x.SthKdvOran = a.SthKdvOran AND x.SthStatu = 'A' " +
                    "AND x.SthIdent > a.SthIdent ORDER BY x.SthIdent LIMIT 1) AS RptSthIdent FROM StokHareket a WHERE SthEvrIdent = @e) WHERE RptSthIdent IS NOT NULL ORDER BY RptSthIdent DESC", e);
                foreach (var pair in pairs)
                {
                    var s = ("@s", pair["SthIdent"]); var r = ("@r", pair["RptSthIdent"]);
                    c.Db.Run("UPDATE BedenHareket SET BdnMiktar = BdnMiktar + IFNULL((SELECT x.BdnMiktar FROM BedenHareket x WHERE x.BdnIdent = @r AND x.BdnDik = BedenHareket.BdnDik " +
                        "AND x.BdnYat = BedenHareket.BdnYat AND x.BdnStatu = 'A'), 0) WHERE BdnIdent = @s", s, r);
                    c.Db.Run("UPDATE BedenHareket SET BdnIdent = @s WHERE BdnIdent = @r AND BdnStatu = 'A' AND NOT EXISTS (SELECT * FROM BedenHareket x " +
                        "WHERE x.BdnIdent = @s AND x.BdnDik = BedenHareket.BdnDik AND x.BdnYat = BedenHareket.BdnYat)", s, r);
                    c.Db.Run("DELETE FROM BedenHareket WHERE BdnIdent = @r", r);
                    c.Db.Run("UPDATE StokHareket SET SthMiktar = SthMiktar + (SELECT SthMiktar FROM StokHareket WHERE SthIdent = @r), " +
                        "SthYrlNetTut = SthYrlNetTut + (SELECT SthYrlNetTut FROM StokHareket WHERE SthIdent = @r) WHERE SthIdent = @s", s, r);
                    c.Db.Run("DELETE FROM StokHareket WHERE SthIdent = @r", r);
                }
            };
            p["FENVOTRO_EvrDel"] = c =>
            {
                var e = ("EvrIdent", c["EvrIdent"]);
                var who = new[] { e, ("Sebp", c["Sebp"]), ("User", c["User"]) };
                Exec(c, "I_OdeDel", e, ("result", 0));
                Exec(c, "I_EvrSthDelPas", who);
                Exec(c, "I_EvrCrhDel", who);
                Exec(c, "I_KdvDel", e);
                Exec(c, "I_StkBoxRem", e);
                Exec(c, "I_StkMixHarEvrDel", e);
                Exec(c, "I_EvrPas", who);
                Exec(c, "I_EvrDetailedLogDel", c.Names.Zip(c.Values).Select(x => (x.First, x.Second)).Where(x => x.First != "Sebp" && x.First != "User").ToArray());
            };

            // ---- FENVOTRO_* triggers ----
            SqliteDataLayer.Triggers["FENVOTRO_EvrObj_Upd"] = ("Evrak", false, (db, keys) =>
            {
                foreach (object key in keys)
                {
                    string typeName = db.Scalar("SELECT EvrTip FROM Evrak WHERE EvrIdent = @k", ("@k", key)) switch
                    {
                        1 => "FENVOTRO.Module.BusinessObjects.OnSiparis",
                        2 => "FENVOTRO.Module.BusinessObjects.SatisSiparis",
                        3 => "FENVOTRO.Module.BusinessObjects.SevkEmri",
                        _ => null,
                    };
                    if (typeName != null)
                        db.Run("UPDATE Evrak SET ObjectType = (SELECT OID FROM XPObjectType WHERE TypeName = @n) WHERE EvrIdent = @k", ("@n", typeName), ("@k", key));
                }
            });
            SqliteDataLayer.Triggers["FENVOTRO_EvrEk_Upd"] = ("EvrakEk", true, (db, keys) =>
            {
                foreach (object key in keys)
                    if (db.Scalar("SELECT a.EvrIdent FROM EvrakEk a JOIN Evrak b ON a.EvrIdent = b.EvrIdent WHERE b.EvrTip = 3 AND a.EvrIdent = @k", ("@k", key)) is int idn && idn != 0)
                        db.Run("UPDATE EvrakEk SET SevkHazIdn = @i WHERE EvrIdent = @i", ("@i", idn));
            });
        }
    }
}
