/*
 * Wraps a single native MT4.ConSymbol record reached through a raw pointer and exposes its fields
 * as read-write properties. Every get and set dereferences that pointer, so no copy is held in
 * managed code and writes reach native memory at once. The owner flag given to the constructor
 * decides whether disposal passes the pointer to Common.delete. ConSymbolArray's indexer builds
 * wrappers with owner false, which leaves that memory to the array. Date fields pass through
 * Common's int and DateTime converters, and the profit mode is cast to ProfitCalculationMode.
 * After Dispose the pointer is null, so no property may be used.
 */
using System;

namespace Elviria.MT4Net
{
    public partial class ConSymbol : IDisposable
    {
        /// <summary>
        /// Pointer to the wrapped record and, with the owner flag, the only state; either dispose
        /// path sets it to null.
        /// </summary>
        unsafe MT4.ConSymbol* m_con_symbol;

        /// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
        private bool m_owner;

        /// <summary>
        /// Stores the pointer as given, without a null check or copy. With the default owner of
        /// true, the wrapper takes charge of handing it to Common.delete on Dispose, so a caller
        /// that keeps its own pointer must pass false.
        /// </summary>
        public unsafe ConSymbol(MT4.ConSymbol* record, bool owner = true)
        {
            m_con_symbol = record;
            m_owner = owner;
        }

        /// <summary>
        /// Type and the other int, uint, double and float properties map one to one onto the record
        /// field of the same name. A set is therefore seen at once by any other wrapper or native
        /// code sharing the pointer; for example, a ConSymbol taken from a ConSymbolArray writes
        /// straight into the array's block.
        /// </summary>
        public unsafe int Type
        {
            get { return m_con_symbol->Type; }
            set { m_con_symbol->Type = value; }
        }

        public unsafe int Digits
        {
            get { return m_con_symbol->Digits; }
            set { m_con_symbol->Digits = value; }
        }

        public unsafe int Trade
        {
            get { return m_con_symbol->Trade; }
            set { m_con_symbol->Trade = value; }
        }

        public unsafe uint BackgroundColor
        {
            get { return m_con_symbol->BackgroundColor; }
            set { m_con_symbol->BackgroundColor = value; }
        }

        public unsafe int Count
        {
            get { return m_con_symbol->Count; }
            set { m_con_symbol->Count = value; }
        }

        public unsafe int CountOriginal
        {
            get { return m_con_symbol->CountOriginal; }
            set { m_con_symbol->CountOriginal = value; }
        }

        /// <summary>
        /// Turns the int field into a bool: 0 reads as false and any other value reads as true, so
        /// a stored 5 reads as true. The Byte steps only carry that 0 or 1 into the comparison. The
        /// MarshalAs U1 attributes make interop marshalling treat the value as a one-byte boolean.
        /// </summary>
        public unsafe bool AllowRealtime
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                Byte allowed;
                if (m_con_symbol->AllowRealtime == 0)
                {
                    allowed = (Byte)(0);
                }
                else
                {
                    allowed = (Byte)(1);
                }
                Byte allowedValue = (Byte)allowed;

                Boolean Result = (Boolean)(allowedValue != 0);
                return Result;
            }

            // The setter writes only 1 or 0, so reading a stored 5 and writing it back leaves 1 in
            // the record, not 5.
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set { m_con_symbol->AllowRealtime = (int)(value ? 1 : 0); }
        }

        /// <summary>
        /// The record keeps the start time as an int. Each read converts it with
        /// Common.DateTimeFromInt and each write with Common.IntFromDateTime, so no DateTime is
        /// stored and the result depends on those converters. Expiration and ValueDate work the
        /// same way.
        /// </summary>
        public unsafe DateTime Starting
        {
            get { return Common.DateTimeFromInt(m_con_symbol->Starting); }
            set { m_con_symbol->Starting = Common.IntFromDateTime(value); }
        }

        public unsafe DateTime Expiration
        {
            get { return Common.DateTimeFromInt(m_con_symbol->Expiration); }
            set { m_con_symbol->Expiration = Common.IntFromDateTime(value); }
        }

        /// <summary>
        /// A plain cast in both directions. An int with no matching ProfitCalculationMode member
        /// comes back as an unnamed enum value rather than failing, and any enum value is written
        /// as its underlying int.
        /// </summary>
        public unsafe ProfitCalculationMode ProfitMode
        {
            get { return (ProfitCalculationMode)m_con_symbol->ProfitMode; }
            set { m_con_symbol->ProfitMode = (int)value; }
        }

        public unsafe int ProfitReserved
        {
            get { return m_con_symbol->ProfitReserved; }
            set { m_con_symbol->ProfitReserved = value; }
        }

        public unsafe int Filter
        {
            get { return m_con_symbol->Filter; }
            set { m_con_symbol->Filter = value; }
        }

        public unsafe int FilterCounter
        {
            get { return m_con_symbol->FilterCounter; }
            set { m_con_symbol->FilterCounter = value; }
        }

        public unsafe double FilterLimit
        {
            get { return m_con_symbol->FilterLimit; }
            set { m_con_symbol->FilterLimit = value; }
        }

        public unsafe int FilterSmoothing
        {
            get { return m_con_symbol->FilterSmoothing; }
            set { m_con_symbol->FilterSmoothing = value; }
        }

        public unsafe float FilterReserved
        {
            get { return m_con_symbol->FilterReserved; }
            set { m_con_symbol->FilterReserved = value; }
        }

        public unsafe int Logging
        {
            get { return m_con_symbol->Logging; }
            set { m_con_symbol->Logging = value; }
        }

        public unsafe int Spread
        {
            get { return m_con_symbol->Spread; }
            set { m_con_symbol->Spread = value; }
        }

        public unsafe int SpreadBalance
        {
            get { return m_con_symbol->SpreadBalance; }
            set { m_con_symbol->SpreadBalance = value; }
        }

        public unsafe int Exemode
        {
            get { return m_con_symbol->Exemode; }
            set { m_con_symbol->Exemode = value; }
        }

        public unsafe int SwapEnable
        {
            get { return m_con_symbol->SwapEnable; }
            set { m_con_symbol->SwapEnable = value; }
        }

        public unsafe int SwapType
        {
            get { return m_con_symbol->SwapType; }
            set { m_con_symbol->SwapType = value; }
        }

        public unsafe double SwapLong
        {
            get { return m_con_symbol->SwapLong; }
            set { m_con_symbol->SwapLong = value; }
        }

        public unsafe double SwapShort
        {
            get { return m_con_symbol->SwapShort; }
            set { m_con_symbol->SwapShort = value; }
        }

        public unsafe int SwapRollover3days
        {
            get { return m_con_symbol->SwapRollover3days; }
            set { m_con_symbol->SwapRollover3days = value; }
        }

        public unsafe double ContractSize
        {
            get { return m_con_symbol->ContractSize; }
            set { m_con_symbol->ContractSize = value; }
        }

        public unsafe double TickValue
        {
            get { return m_con_symbol->TickValue; }
            set { m_con_symbol->TickValue = value; }
        }

        public unsafe double TickSize
        {
            get { return m_con_symbol->TickSize; }
            set { m_con_symbol->TickSize = value; }
        }

        public unsafe int StopsLevel
        {
            get { return m_con_symbol->StopsLevel; }
            set { m_con_symbol->StopsLevel = value; }
        }

        public unsafe int GtcPendings
        {
            get { return m_con_symbol->GtcPendings; }
            set { m_con_symbol->GtcPendings = value; }
        }

        public unsafe int MarginMode
        {
            get { return m_con_symbol->MarginMode; }
            set { m_con_symbol->MarginMode = value; }
        }

        public unsafe double MarginInitial
        {
            get { return m_con_symbol->MarginInitial; }
            set { m_con_symbol->MarginInitial = value; }
        }

        public unsafe double MarginMaintenance
        {
            get { return m_con_symbol->MarginMaintenance; }
            set { m_con_symbol->MarginMaintenance = value; }
        }

        public unsafe double MarginHedged
        {
            get { return m_con_symbol->MarginHedged; }
            set { m_con_symbol->MarginHedged = value; }
        }

        public unsafe double MarginDivider
        {
            get { return m_con_symbol->MarginDivider; }
            set { m_con_symbol->MarginDivider = value; }
        }

        public unsafe double Point
        {
            get { return m_con_symbol->Point; }
            set { m_con_symbol->Point = value; }
        }

        public unsafe double Multiply
        {
            get { return m_con_symbol->Multiply; }
            set { m_con_symbol->Multiply = value; }
        }

        public unsafe double BidTickvalue
        {
            get { return m_con_symbol->BidTickvalue; }
            set { m_con_symbol->BidTickvalue = value; }
        }

        public unsafe double AskTickvalue
        {
            get { return m_con_symbol->AskTickvalue; }
            set { m_con_symbol->AskTickvalue = value; }
        }

        public unsafe int LongOnly
        {
            get { return m_con_symbol->LongOnly; }
            set { m_con_symbol->LongOnly = value; }
        }

        public unsafe int InstantMaxVolume
        {
            get { return m_con_symbol->InstantMaxVolume; }
            set { m_con_symbol->InstantMaxVolume = value; }
        }

        public unsafe int FreezeLevel
        {
            get { return m_con_symbol->FreezeLevel; }
            set { m_con_symbol->FreezeLevel = value; }
        }

        public unsafe int MarginHedgedStrong
        {
            get { return m_con_symbol->MarginHedgedStrong; }
            set { m_con_symbol->MarginHedgedStrong = value; }
        }

        public unsafe DateTime ValueDate
        {
            get { return Common.DateTimeFromInt(m_con_symbol->ValueDate); }
            set { m_con_symbol->ValueDate = Common.IntFromDateTime(value); }
        }

        public unsafe int QuotesDelay
        {
            get { return m_con_symbol->QuotesDelay; }
            set { m_con_symbol->QuotesDelay = value; }
        }

        public unsafe int SwapOpenprice
        {
            get { return m_con_symbol->SwapOpenprice; }
            set { m_con_symbol->SwapOpenprice = value; }
        }

        /// <summary>
        /// Symbol and Description are read through their properties, so this dereferences the
        /// pointer and must not be called after Dispose.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Symbol: {0}, Description: {1}", Symbol, Description);
        }

        /// <summary>
        /// Runs from Dispose(true). An owning wrapper passes the pointer to Common.delete and a
        /// non-owning one skips that step; both then clear the field, so the record can no longer
        /// be reached through this object.
        /// </summary>
        private unsafe void DisposeUnmanagedResources()
        {
            MT4.ConSymbol* pointer = m_con_symbol;
            if (m_owner)
                Common.delete(pointer);
            // Because the field is cleared, a repeated Dispose on an owner passes a null pointer
            // to Common.delete rather than the old address.
            m_con_symbol = default(MT4.ConSymbol*);
        }

        /// <summary>
        /// Exposes the pointer itself. Ownership does not pass to the caller, and the pointer
        /// becomes invalid once it is disposed.
        /// </summary>
        public unsafe MT4.ConSymbol* ToAPI()
        {
            return m_con_symbol;
        }

        /// <summary>
        /// Same steps as DisposeUnmanagedResources, reached from Dispose(false); the disposing
        /// argument is not read.
        /// </summary>
        private unsafe void Dispose_finally(bool disposing)
        {
            MT4.ConSymbol* pointer = m_con_symbol;
            if (m_owner)
                Common.delete(pointer);
            m_con_symbol = default(MT4.ConSymbol*);
        }

        /// <summary>
        /// Chooses the cleanup by its argument: true comes from Dispose(), false from any other
        /// caller. Both choices run the same owner check and null the pointer, so the outcome does
        /// not depend on A_0.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                this.DisposeUnmanagedResources();
            }
            else
            {
                this.Dispose_finally(A_0);
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            // Dispose(true) has already done the cleanup, so the runtime is told not to run a
            // finalizer for this object.
            GC.SuppressFinalize(this);
        }
    }
}
