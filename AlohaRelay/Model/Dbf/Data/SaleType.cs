using AlohaRelay.Model.Dbf.Enums;

namespace AlohaRelay.Model.Dbf.Data
{
    /// <summary>
    /// Sale record type codes that GNDData reads from GndSale.Type, numbered as in GndSaleTypes.
    /// </summary>
    public static class SaleType
    {
        public const double SEAT = (int)GndSaleTypes.NET;
        public const double ORDERMODE = (int)GndSaleTypes.ORDER_MODE_CHARGE;
        public const double TAXINFO = (int)GndSaleTypes.EXCL_TAX;
        public const double ADDTAX = (int)GndSaleTypes.INCL_TAX;
        public const double TAX3 = (int)GndSaleTypes.TAX_REFUND;
        public const double COMP = (int)GndSaleTypes.COMP;
        public const double PROMO = (int)GndSaleTypes.PROMO;
    }
}
