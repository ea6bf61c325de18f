/*
 * Names the numeric sale-type codes used with GND data; the values are explicit and sparse, so
 * each member's number, not its position, carries its meaning.
 */
namespace AlohaRelay.Model.Dbf.Enums
{
    public enum GndSaleTypes
    {
        TOTAL_INCL_TAX = 1,
        EXCL_TAX = 2,
        PAYMENT = 4,
        COMP = 5,
        PROMO = 6,
        TOTAL_VOID = 13,
        PETTY_CASH = 15,
        ORDER_MODE_CHARGE = 18,
        GIFT_CARD_AMOUNT = 23,
        TAX = 24,
        NET = 31,
        INCL_TAX = 33,
        TOTAL_REFUND = 35,
        TAX_REFUND = 36,
        TOTAL_EXCL_TAX = 53,
        REVENUE_AMOUNT = 61,
        CANCEL = 75,
        DISCOUNTED_REVENUE_AMOUNT = 94
    }

}
