namespace AlohaRelay.Model.Dbf.Data
{
    /// <summary>
    /// Sale record type codes that GNDData reads from GndSale.Type, numbered as in GndSaleTypes.
    /// </summary>
    public static class SaleType
    {
        public const double SEAT = 31;
        public const double ORDERMODE = 18;
        public const double TAXINFO = 2;
        public const double ADDTAX = 33;
        public const double TAX3 = 36;
        public const double COMP = 5;
        public const double PROMO = 6;
    }
}
