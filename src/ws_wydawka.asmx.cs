/*
 * Builds and runs one SQL report for a single day that lists products with two sums per product:
 * the quantity from dok_zam as zamowienie and the quantity from dok_dd, dok_rw, dok_dar and
 * dok_fwe as wydano. The single web method first checks the caller's token and validates the date
 * and kurs. It then assembles two filter fragments, one for the order subqueries and one for the
 * issue-document subqueries, from groups, settings, route name and customer group. Next it picks
 * one of three query shapes by tryb, appends the product filters again to the outer query, sorts
 * the result and hands it to pb1 to run and format. Any exception is logged and becomes the plain
 * "Błąd" reply.
 */
using System;
using System.Web.Services;

namespace cybevex
{
    public partial class ws_wydawka : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns either the text produced by pb1.SQL_Select_ciag_PZ_pusta or "Błąd", and no
        /// exception leaves the method, so callers must treat "Błąd" as the failure marker. Despite
        /// its name, dzienYYYYMMDD must use the yyyy-MM-dd form. A null kier_skrot or GrupaKon
        /// throws on .Equals and so ends in "Błąd", while a null tryb falls through to the full
        /// product list.
        /// </summary>
        [WebMethod]
        public String Wypisz_Produkty_dla_kier(String user, String g, String idurzadzenia, String kurs, String kier_skrot
             , String tryb
             , String dzienYYYYMMDD
              , String GrupaKon)
        {
            try
            {
                // The token check runs first, so a rejected caller causes no settings reads and no
                // SQL; the method name is passed along with the credentials.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_dla_kier").Equals(false)) { return "Błąd"; }
                // ParseExact with the invariant culture accepts only a four-digit year, two-digit
                // month and two-digit day separated by dashes. Any other shape throws
                // FormatException, which the catch turns into "Błąd". Only dz.Date is used later,
                // and the day range comes from zmr.Dat.
                DateTime dz = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                // kurs is spliced unquoted into column names (dzz.ilosc plus kurs, dzk.kier_id
                // plus kurs) and compared with dz.zmiany_nr, so only letters, digits and
                // underscore pass. A null kurs skips the loop, and an empty one adds no suffix,
                // leaving plain ilosc and kier_id.
                if (kurs != null)
                {
                    foreach (char c in kurs)
                    {
                        // Any other character, such as a space or a hyphen, ends the call with
                        // "Błąd" before any query is built.
                        if (!char.IsLetterOrDigit(c) && c != '_') { return "Błąd"; }
                    }
                }

                // This fragment is placed as {2} inside every dok_zam subquery, where dz is the
                // order header, dzz its lines and dzk the optional row from dok_zam_kierowcy.
                String WHERE_kat = "";
                // This fragment is placed as {3} inside the issue-document subqueries, which have
                // no dzk alias, so route matching there goes through dz.id_trasy instead.
                String WHERE_kat_zam = "";


                // Every group or kind value is handled the same way. An empty value adds no
                // filter. A value without an apostrophe is wrapped into one literal, so CH becomes
                // 'CH' and gives grupa6 in ('CH'). A value that already contains an apostrophe is
                // inserted as it is, so it must already be a quoted list such as 'A','B'.
                String grupa = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!grupa.Equals(""))
                {
                    if (!grupa.Contains("'"))
                    {
                        grupa = "'" + grupa + "'";
                    }
                    // Both fragments correlate to the line's product, so only lines of products in
                    // an allowed grupa6 count toward the sums; the outer query gets a matching
                    // filter on p.prod_id further down.
                    WHERE_kat = WHERE_kat + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and pp.grupa6 in (" + grupa + "))=1";
                    WHERE_kat_zam = WHERE_kat_zam + " and (select top 1 1 from Produkty as pp where pp.prod_id= DZZ.prod_id and pp.grupa6 in (" + grupa + "))=1";
                }
                // The production-group filter is keyed through p.id_grprod of the outer product
                // row. Once it is active, products whose group has an empty Grupa_w_Zam never
                // match.
                String grupaprod = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!grupaprod.Equals(""))
                {
                    if (!grupaprod.Contains("'"))
                    {
                        grupaprod = "'" + grupaprod + "'";
                    }

                    WHERE_kat = WHERE_kat + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + grupaprod + "))=1";
                    WHERE_kat_zam = WHERE_kat_zam + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + grupaprod + "))=1";

                }
                // This setting is read here for the subquery filters and read again below for the
                // outer query. Both reads must agree for the sums and the product list to be
                // filtered alike.
                String opcjaNArtykul_dla_asortymentu = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie");
                if (opcjaNArtykul_dla_asortymentu.Equals("1"))
                {
                    // With the setting at "1", only products whose Produkty_parametry row has a
                    // nonzero act_Ewydawka contribute, on top of the rodzaj filter that both
                    // branches apply.
                    WHERE_kat = WHERE_kat + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    WHERE_kat_zam = WHERE_kat_zam + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    String rodzajprod = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!rodzajprod.Equals(""))
                    {
                        if (!rodzajprod.Contains("'"))
                        {
                            rodzajprod = "'" + rodzajprod + "'";
                        }

                        WHERE_kat = WHERE_kat + " and p.rodzaj in(" + rodzajprod + ")";
                        WHERE_kat_zam = WHERE_kat_zam + " and p.rodzaj in(" + rodzajprod + ")";
                    }
                }
                else
                {
                    // This is the same rodzaj filter as above. Unlike the outer query below, an
                    // empty rodzaj here adds nothing rather than defaulting to 'P'.
                    String rodzajprod = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!rodzajprod.Equals(""))
                    {
                        if (!rodzajprod.Contains("'"))
                        {
                            rodzajprod = "'" + rodzajprod + "'";
                        }

                        WHERE_kat = WHERE_kat + " and p.rodzaj in(" + rodzajprod + ")";
                        WHERE_kat_zam = WHERE_kat_zam + " and p.rodzaj in(" + rodzajprod + ")";
                    }
                }
                // pma176 names a production group, and pma177 decides whether products with rodzaj
                // 'T' pass alongside it. Both are read once and reused for the outer filter.
                String ID_Grprod = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                String Filtr_Grprod = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");
                String _id_grprod = "";
                if (!ID_Grprod.Equals(""))
                {
                    // The id returned by SYS_GrProdID is spliced unquoted into p.id_grprod=..., so
                    // it must be a bare number. When pma176 is empty, _id_grprod stays empty and
                    // is never used.
                    _id_grprod = zms.SYS_GrProdID(user, g, idurzadzenia, ID_Grprod);
                    if (Filtr_Grprod.Equals("1"))
                    {
                        // With pma177 at "1" the condition becomes an OR: an id of 5 gives
                        // (p.id_grprod=5 or p.rodzaj='T'), so 'T' products are kept whatever their
                        // group.
                        WHERE_kat = WHERE_kat + " and (p.id_grprod=" + _id_grprod + "   or p.rodzaj='T')";
                        WHERE_kat_zam = WHERE_kat_zam + " and (p.id_grprod=" + _id_grprod + "   or p.rodzaj='T')";
                    }
                    else
                    {
                        WHERE_kat = WHERE_kat + " and (p.id_grprod=" + _id_grprod + "   )";
                        WHERE_kat_zam = WHERE_kat_zam + " and (p.id_grprod=" + _id_grprod + "   )";
                    }
                }
                // An empty kier_skrot means all routes. Otherwise each subquery counts only
                // documents on the route whose NAZWA_TRASY equals the given name.
                if (!kier_skrot.Equals(""))
                {
                    // For orders, the route comes from the dzk column whose name is kier_id
                    // followed by kurs as returned by zmr.ReplaceAmrykany. Because dzk is a left
                    // join, an order with no driver row compares NULL and never matches once this
                    // filter is on.
                    WHERE_kat = WHERE_kat + " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id" + zmr.ReplaceAmrykany(kurs) + "= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                    // Issue documents carry the route on their header as dz.id_trasy, so kurs
                    // plays no part in this fragment.
                    WHERE_kat_zam = WHERE_kat_zam + " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and [NAZWA_TRASY] = '" + zmr.ReplaceAmrykany(kier_skrot) + "')=1";
                }

                // The customer-group filter goes through the header's konh_id. The same text fits
                // both fragments because both subquery families alias the header as dz.
                if (!GrupaKon.Equals(""))
                {
                    //wgrupakontrahenta
                    WHERE_kat = WHERE_kat + " and (select top 1 1 from [S_Grupy_Kontrahentow] as gk inner join kontrahenci as k on gk.id_GrKonh=k.id_gr_konh where dz.konh_id=k.konh_id and gk.[Grupa_Konh] = '" + zmr.ReplaceAmrykany(GrupaKon) + "')=1";
                    WHERE_kat_zam = WHERE_kat_zam + " and (select top 1 1 from [S_Grupy_Kontrahentow] as gk inner join kontrahenci as k on gk.id_GrKonh=k.id_gr_konh where dz.konh_id=k.konh_id and gk.[Grupa_Konh] = '" + zmr.ReplaceAmrykany(GrupaKon) + "')=1";
                }
                // tryb is logged before the query is built, so the log shows the requested mode
                // even when a later step fails.
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Produkty_dla_kier:tryb:" + tryb);
                String SQlZapyt = "";
                // The templates use these placeholders: {0} is empty and unused, {1} is kurs, {2}
                // is WHERE_kat, {3} is WHERE_kat_zam, {4} is the date condition on Dz.data and {5}
                // is the one on Dz.ddout_data_wyst. zmr.Dat builds both date conditions with
                // dz.Date as both bounds. Because tryb is compared with ==, a null or unknown
                // value selects the last template.
                if (tryb == "zamówione")
                {
                    // "zamówione" lists only products whose ordered sum for the day is nonzero.
                    // wydano sums the column named by polewydanie1 over documents whose zmiany_nr
                    // equals kurs. ilempp, ilewybraki and ilezlecone are constant zeros. The
                    // template may hold no other braces, since String.Format would read them as
                    // placeholders and throw.
                    SQlZapyt = String.Format(
                        @"SELECT 
                            p." + pb1.Pskr() + @" as prod_naz_skrot ,prod_nazwa_id ,0 as ilempp,0 as ilewybraki,0 as ilezlecone  

                        ,isnull((select sum(dzz.ilosc{1})
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where dzz.prod_id=p.prod_id
                                      {2}
                                      {4}
                                    ) ,0) as zamowienie
                        ,isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)  
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0) as wydano
                        FROM produkty as p  
                        where isnull((select sum(dzz.ilosc{1})
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where dzz.prod_id=p.prod_id
                                    {4}
                                    {2}
                                    ) ,0)<>0
                        "
                        , "", zmr.ReplaceAmrykany(kurs), WHERE_kat, WHERE_kat_zam, " and " + zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.data", dz.Date)
                        , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.ddout_data_wyst", dz.Date));
                }
                else if (tryb == "niewydane")
                {
                    // "niewydane" keeps products whose ordered sum differs from the issued sum.
                    // With 10 ordered and 7 issued the product is listed; with 10 and 10 it is
                    // not; with 0 ordered and 5 issued it is listed. The comparison also adds
                    // dok_par, which the wydano column leaves out, so a row can show zamowienie
                    // equal to wydano when dok_par holds quantities.
                    SQlZapyt = String.Format(
                        @"SELECT 
                            p." + pb1.Pskr() + @" as prod_naz_skrot ,prod_nazwa_id ,0 as ilempp,0 as ilewybraki,0 as ilezlecone  
                        ,isnull((select sum(dzz.ilosc{1})
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where dzz.prod_id=p.prod_id
                                      {2}
                                      {4}
                                    ) ,0) as zamowienie
                        ,isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)  
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0) as wydano
                        FROM produkty as p  
                        where isnull((select sum(dzz.ilosc{1})
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where dzz.prod_id=p.prod_id
                                      {2}
                                      {4}
                                    ) ,0)<>
                        isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)  
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        "
                        , "", zmr.ReplaceAmrykany(kurs), WHERE_kat, WHERE_kat_zam, " and " + zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.data", dz.Date)
                        , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.ddout_data_wyst", dz.Date));
                }
                else
                {
                    // Any other tryb lists every product with nonzero prod_on and act_sale, even
                    // when nothing was ordered or issued; isnull turns both missing sums into 0.
                    SQlZapyt = string.Format(
                        @"SELECT 
                            p." + pb1.Pskr() + @" as prod_naz_skrot ,prod_nazwa_id ,0 as ilempp,0 as ilewybraki,0 as ilezlecone  
                        ,isnull((select sum(dzz.ilosc{1})
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where dzz.prod_id=p.prod_id
                                      {2}
                                      {4}
                                    ) ,0) as zamowienie
                        ,isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)  
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0) as wydano
                            FROM produkty as p  
                        where prod_on<>0 and act_sale<>0 
                     ", ""
                      , zmr.ReplaceAmrykany(kurs), WHERE_kat, WHERE_kat_zam, " and " + zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.data", dz.Date)
                        , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.ddout_data_wyst", dz.Date));
                }


                // Each template ends in an open WHERE clause, so every addition starts with and
                // and applies to the p rows themselves. Without these filters, the third mode
                // would still list products outside the allowed groups, with zero sums. The
                // re-read gives the raw value, which is quoted again by the same rule.
                grupa = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                if (!grupa.Equals(""))
                {
                    if (!grupa.Contains("'"))
                    {
                        grupa = "'" + grupa + "'";
                    }
                    SQlZapyt = SQlZapyt + " and (select top 1 1 from Produkty as pp where pp.prod_id=p.prod_id and pp.grupa6 in (" + grupa + "))=1";

                }
                grupaprod = SYS_GrupaProd_s_waga(user, g, idurzadzenia);
                if (!grupaprod.Equals(""))
                {
                    if (!grupaprod.Contains("'"))
                    {
                        grupaprod = "'" + grupaprod + "'";
                    }
                    SQlZapyt = SQlZapyt + " and (select top 1 1 from S_Grupy_Produkcyjne as pp where pp.id_grprod=p.id_grprod and Grupa_w_Zam<>'' and Grupa_w_Zam in (" + grupaprod + "))=1";

                }
                // This is the second read of the same setting used for WHERE_kat above.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    SQlZapyt = SQlZapyt + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    String rodzajprod = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!rodzajprod.Equals(""))
                    {
                        if (!rodzajprod.Contains("'"))
                        {
                            rodzajprod = "'" + rodzajprod + "'";
                        }

                        SQlZapyt = SQlZapyt + " and p.rodzaj in(" + rodzajprod + ")";
                    }
                }
                else
                {
                    String rodzajprod = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!rodzajprod.Equals(""))
                    {
                        if (!rodzajprod.Contains("'"))
                        {
                            rodzajprod = "'" + rodzajprod + "'";
                        }

                        SQlZapyt = SQlZapyt + " and p.rodzaj in(" + rodzajprod + ")";
                    }
                    else
                    {
                        // Only the outer query defaults to rodzaj 'P' when no kind is configured
                        // and the setting is off. With the setting at "1" and no kind, all kinds
                        // remain.
                        SQlZapyt = SQlZapyt + " and p.rodzaj='P'";
                    }
                }

                // Here the production group is checked through a Produkty subquery by prod_id,
                // with the same 'T' exception when pma177 is "1"; the _id_grprod fetched above is
                // reused.
                if (!ID_Grprod.Equals(""))
                {

                    if (Filtr_Grprod.Equals("1"))
                    {
                        SQlZapyt = SQlZapyt + " and (select top 1 1 from Produkty as pp where pp.prod_id=p.prod_id and (pp.id_grprod=" + _id_grprod + " or pp.rodzaj='T'))=1";
                    }
                    else
                    {
                        SQlZapyt = SQlZapyt + " and (select top 1 1 from Produkty as pp where pp.prod_id=p.prod_id and (pp.id_grprod=" + _id_grprod + " ))=1";
                    }
                }






                // ORDER BY must follow every appended condition, so it is added only after the
                // WHERE clause is complete.
                SQlZapyt = SQlZapyt + " order by p.prod_numer_id";
                // These names match SELECT aliases but follow a different order, and the zero
                // columns ilempp, ilewybraki and ilezlecone are not listed; renaming an alias
                // above means updating this list too.
                string[] nagłówki = { "prod_naz_skrot", "zamowienie", "wydano" ,"prod_nazwa_id" };
                              // The text built by pb1.SQL_Select_ciag_PZ_pusta from the rows is
                              // returned to the caller unchanged.
                              return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SQlZapyt, nagłówki);
            }
            catch (Exception ex)
            {
                // The full exception text, including its stack, is logged with the method name as
                // a prefix. The caller only sees "Błąd", the same reply as for a bad token or
                // kurs.
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_dla_kier:" + ex.ToString());
                return "Błąd";
            }
        }

    }
}
