/*
 * Fixed string identifiers, one per picture category: general, car, home, logistics and
 * miscellaneous. They are const, so their values are compiled into every assembly that uses them,
 * and changing one here means rebuilding those callers too.
 */
namespace PhotoProofLibrary.Configs
{
    public class Categories
    {
        //General
        public const string AUDITIDX = "recov-tycin-mozac-gyzam-mehok-nokyn-gyreb-depal-pabal-camul-lokyc-kizib-fimeh-teluz-zihup-mipol-lixyr";
        //Car
        public const string CARIDX = "ruroh-vihed-pokos-vuhek-digan-carak-gemuv-figib-zeryg-torep-sicoh-momus-bynuv-niduk-fynyt-sosag-lyxor";
        //Home
        public const string HOMEIDX = "retok-hiduk-hucif-masad-mycip-kusuz-gucim-gafop-monur-vedus-zikur-gogev-cynuc-havuv-vupuc-nevar-vuxor";
        //Logistics
        public const string LOGISTICSIDX = "rivec-hufob-fezot-paceh-myvic-meryc-timen-ticok-syveh-purad-vusaf-lupib-pasob-kazuk-gemar-mehas-sexir";
        //Miscellaneous
        public const string MISCIDX = "rokoc-rifeb-vetad-hipuh-tyrom-zehuf-medem-zerim-tedyp-pyzom-halep-cimok-mekih-repom-giluc-gifih-cyxor";
    }
}
