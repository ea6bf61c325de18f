/*
 * Holds fifteen separately appendable text logs, one per GND data kind. AliveMessage reads them
 * through its shared static instance and writes each one as an attribute. Each log starts as an
 * empty StringBuilder, and ClearLogs resets all of them in one call.
 */
using System.Text;

namespace AlohaRelay.Model.Messages
{
    public class GndLogMessage
    {
        public void ClearLogs()
        {
            // New builders are assigned rather than the old ones cleared. Code still holding a
            // reference to an old builder keeps its text, and further appends to that builder no
            // longer reach this holder.
            GeneralGndLog = new StringBuilder();
            CompLog = new StringBuilder();
            TenderLog = new StringBuilder();
            EmployeeLog = new StringBuilder();
            PromotionLog = new StringBuilder();
            OrderLog = new StringBuilder();
            TaxLog = new StringBuilder();
            ItemLog = new StringBuilder();
            GChkInfoLog = new StringBuilder();
            GndSaleLog = new StringBuilder();
            GndTurnLog = new StringBuilder();
            GndItemLog = new StringBuilder();
            GndVoidLog = new StringBuilder();
            GndLineLog = new StringBuilder();
            GndTndrLog = new StringBuilder();
        }


        /// <summary>
        /// Public setters let a caller swap any single log without touching the others.
        /// </summary>
        public StringBuilder GeneralGndLog { get; set; } = new StringBuilder();
        public StringBuilder CompLog { get; set; } = new StringBuilder();
        public StringBuilder TenderLog { get; set; } = new StringBuilder();
        public StringBuilder EmployeeLog { get; set; } = new StringBuilder();
        public StringBuilder PromotionLog { get; set; } = new StringBuilder();
        public StringBuilder OrderLog { get; set; } = new StringBuilder();
        public StringBuilder TaxLog { get; set; } = new StringBuilder();
        public StringBuilder ItemLog { get; set; } = new StringBuilder();
        public StringBuilder GChkInfoLog { get; set; } = new StringBuilder();
        public StringBuilder GndSaleLog { get; set; } = new StringBuilder();
        public StringBuilder GndTurnLog { get; set; } = new StringBuilder();
        public StringBuilder GndItemLog { get; set; } = new StringBuilder();
        public StringBuilder GndVoidLog { get; set; } = new StringBuilder();
        public StringBuilder GndLineLog { get; set; } = new StringBuilder();
        public StringBuilder GndTndrLog { get; set; } = new StringBuilder();


    }
}
