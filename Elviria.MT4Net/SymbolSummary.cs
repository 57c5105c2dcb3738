/*
 * Wraps one native per-symbol summary struct by pointer: the symbol count, digits, type and open
 * order count, the buy and sell lot totals with their prices and profit, and the same figures
 * again for covered positions. Every property reads or writes the struct through the pointer with
 * no conversion. ToString joins all the shown figures into one line with a StringBuilder.
 * Instances made by SymbolSummaryArray do not own their memory, while an owning instance frees it
 * through Module1.delete when disposed; both kinds null their pointer then.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
namespace Elviria.MT4Net
{
    public unsafe partial class SymbolSummary : IDisposable
    {
        /// <summary>
        /// Points at the summary. When m_owner is false, it points inside the array's block.
        /// </summary>
        MT4.SymbolSummary* m_symbol_summary;

        /// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
        private bool m_owner;

        /// <summary>
        /// Takes the pointer as given, with no null check, so record must point at a live struct
        /// before any property is read.
        /// </summary>
        public unsafe SymbolSummary(MT4.SymbolSummary* record, bool owner = true)
        {
            m_symbol_summary = record;
            m_owner = owner;
        }
        
        // Number of symbols
        public System.Int32 Count
        {
            get { return m_symbol_summary->count; }
            set { m_symbol_summary->count = value; }
        }
        // Accuracy for quotes
        public System.Int32 Digits
        {
            // Digits, Type and Count are raw integers returned as stored, with no rounding or
            // lookup applied.
            get { return m_symbol_summary->digits; }
            set { m_symbol_summary->digits = value; }
        }
        // Symbol type
        public System.Int32 Type
        {
            get { return m_symbol_summary->type; }
            set { m_symbol_summary->type = value; }
        }
        // Number of open positions
        public System.Int32 Orders
        {
            get { return m_symbol_summary->orders; }
            set { m_symbol_summary->orders = value; }
        }
        // Summary buying lot
        public System.Int64 Buylots
        {
            // Lot totals use Int64, so they can hold values beyond the Int32 range used for the
            // order counts.
            get { return m_symbol_summary->buylots; }
            set { m_symbol_summary->buylots = value; }
        }
        // Summary selling lot
        public System.Int64 Selllots
        {
            get { return m_symbol_summary->selllots; }
            set { m_symbol_summary->selllots = value; }
        }
        // Middle price
        public System.Double BuyPrice
        {
            // Prices and profit are doubles passed through unchanged, with no scaling by Digits.
            get { return m_symbol_summary->buyprice; }
            set { m_symbol_summary->buyprice = value; }
        }
        // Middle price
        public System.Double SellPrice
        {
            get { return m_symbol_summary->sellprice; }
            set { m_symbol_summary->sellprice = value; }
        }
        // Symbol profit
        public System.Double Profit
        {
            get { return m_symbol_summary->profit; }
            set { m_symbol_summary->profit = value; }
        }
        // Number of positions in "hedge" (covered)
        public System.Int32 CovOrders
        {
            // The Cov properties follow the plain ones field for field, reading the
            // covered-position counterparts in the struct.
            get { return m_symbol_summary->cov_orders; }
            set { m_symbol_summary->cov_orders = value; }
        }
        // "Hedge" buying lot
        public System.Int64 CovBuyLots
        {
            get { return m_symbol_summary->cov_buylots; }
            set { m_symbol_summary->cov_buylots = value; }
        }
        // "Hedge" selling lot
        public System.Int64 CovSellLots
        {
            get { return m_symbol_summary->cov_selllots; }
            set { m_symbol_summary->cov_selllots = value; }
        }
        // "Hedge" middle price
        public System.Double CovBuyPrice
        {
            get { return m_symbol_summary->cov_buyprice; }
            set { m_symbol_summary->cov_buyprice = value; }
        }
        // "Hedge" middle price
        public System.Double CovSellPrice
        {
            get { return m_symbol_summary->cov_sellprice; }
            set { m_symbol_summary->cov_sellprice = value; }
        }
        // "Hedge" symbol total profit
        public System.Double CovProfit
        {
            get { return m_symbol_summary->cov_profit; }
            set { m_symbol_summary->cov_profit = value; }
        }
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The first fragment starts without a separator, and the next two each begin with ",
            // ", so the three join into one comma-separated line. For example, Count 2 and Orders
            // 5 appear as "Count: 2, ... Orders: 5" with no leading comma.
            sb.AppendFormat("Symbol: {0}, Count: {1}, Digits: {2}, Type: {3}, Orders: {4}", 
                Symbol, m_symbol_summary->count, m_symbol_summary->digits, m_symbol_summary->type, m_symbol_summary->orders);
            sb.AppendFormat(", Buylots: {0}, Selllots: {1}, BuyPrice: {2}, SellPrice: {3}, Profit: {4}", 
                m_symbol_summary->buylots, m_symbol_summary->selllots, m_symbol_summary->buyprice, m_symbol_summary->sellprice, m_symbol_summary->profit);
            // The Cov values come after the plain ones, in the same order as the properties above.
            sb.AppendFormat(", CovOrders: {0}, CovBuyLots: {1}, CovSellLots: {2}, CovBuyPrice: {3}, CovSellPrice: {4}, CovProfit: {5}",
                 m_symbol_summary->cov_orders, m_symbol_summary->cov_buylots, m_symbol_summary->cov_selllots, m_symbol_summary->cov_buyprice, m_symbol_summary->cov_sellprice, m_symbol_summary->cov_profit);
            return sb.ToString();
        }
        void Delete()
        {
            // For a non-owner only the pointer is cleared, because the array frees the block that
            // holds this record.
            if (m_owner)
                Elviria.MT4Net.Module1.delete(m_symbol_summary);
            m_symbol_summary = null;
        }
        /// <summary>
        /// Returns the live pointer, not a copy, so it must not be used after its owner is
        /// disposed.
        /// </summary>
        public MT4.SymbolSummary* ToAPI()
        {
            return m_symbol_summary;
        }
        private void InternalDelete()
        {
            if (m_owner)
                Elviria.MT4Net.Module1.delete(m_symbol_summary);
            m_symbol_summary = null;
        
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions] protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool bDisposing)
        {
            // Delete and InternalDelete do the same work, so either flag value frees an owned
            // struct and nulls the pointer.
            if(bDisposing)
                Delete();
            else
                InternalDelete();
            
        }
        /// <summary>
        /// Dispose runs the true branch and then tells the GC to skip finalization for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
