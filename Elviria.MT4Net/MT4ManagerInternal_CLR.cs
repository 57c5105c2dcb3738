/*
 * Exposes native MT4 symbol group, group security and tick records to managed code as disposable
 * wrappers over raw pointers, each paired with an array type that holds a native block and its
 * length. Single-record wrappers read and write the native fields directly, so a setter changes
 * native memory at once with no copy. An array's indexer and enumerator hand out new element
 * wrappers that point into the block with owner set to false, so only the array can free that
 * block. Each type releases through NativeHelpers from both Dispose and its finalizer, and Dispose
 * suppresses the finalizer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace Elviria.MT4Net
{
   /// <summary>
   /// Wraps one native symbol group record and deletes it on dispose or finalization when the
   /// wrapper owns the pointer it was built from; an array's element does not.
   /// </summary>
   public unsafe class ConSymbolGroup : IDisposable
   {
      /// <summary>
      /// Native record read by every member; Release sets it to null, so the wrapper must not be
      /// read after disposal.
      /// </summary>
      private MT4.ConSymbolGroup* m_con_symbol_group;

      /// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
      private bool m_owner;

      /// <summary>
      /// Takes the pointer without copying; with owner left at true the wrapper becomes responsible
      /// for deleting the record, so a caller that frees the record elsewhere must pass false.
      /// </summary>
      public unsafe ConSymbolGroup(MT4.ConSymbolGroup* record, bool owner = true)
      {
         m_con_symbol_group = record;
         m_owner = owner;
      }

      public string Name
      {
         get
         {
            // Copies the native null-terminated text into a new managed string on every read;
            // nothing is cached.
            return new string(m_con_symbol_group->name);
         }
      }

      public string Description
      {
         get
         {
            return new string(m_con_symbol_group->descriptions);
         }
      }

      public override string ToString()
      {
         string name = new string(m_con_symbol_group->name);
         string description = new string(m_con_symbol_group->descriptions);
         return String.Format("Name: {0}, Description: {1}", name, description);
      }

      /// <summary>
      /// Runs only when Dispose was never called, and releases the same way Dispose does.
      /// </summary>
      ~ConSymbolGroup()
      {
         Dispose(false);
      }

      /// <summary>
      /// Frees the record only when this wrapper owns it, then forgets the pointer in both cases,
      /// so element wrappers taken from an array never delete memory inside the array's block.
      /// </summary>
      private void Release()
      {
         if (m_owner)
             NativeHelpers.Delete(m_con_symbol_group);
         m_con_symbol_group = null;
      }

      /// <summary>
      /// Ignores disposing: the wrapper holds only native memory, so the release is the same from
      /// Dispose and from the finalizer.
      /// </summary>
      [HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose(bool disposing)
      {
         Release();
      }

      /// <summary>
      /// Releases first, then suppresses finalization so the finalizer does not run Release a
      /// second time.
      /// </summary>
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }

   /// <summary>
   /// Holds a native block of symbol group records with its count and frees the whole block with
   /// NativeHelpers.DeleteArray on disposal; element wrappers point into that block and must not be
   /// used after the array is disposed.
   /// </summary>
   public unsafe class ConSymbolGroupArray : IEnumerable<ConSymbolGroup>, IDisposable
   {
      private MT4.ConSymbolGroup* m_con_symbol_group_array;
      /// <summary>
      /// Number of records in the block; the indexer accepts 0 up to this value minus one.
      /// </summary>
      private int m_array_size;

      /// <summary>
      /// Walks the array by index through the indexer, starting before the first element at -1;
      /// each Current read builds a fresh non-owning wrapper, so two reads at one position give two
      /// distinct objects over the same record.
      /// </summary>
      private class ConSymbolGroupEnumerator : IEnumerator<ConSymbolGroup>
      {
         private ConSymbolGroupArray m_infos;
         private int m_index;

         public ConSymbolGroupEnumerator(ConSymbolGroupArray infos)
         {
            m_infos = infos;
            m_index = -1;
         }

         /// <summary>
         /// Advances first, then compares with Length: for Length 2 the calls return true, true,
         /// false, leaving the index at 2; further calls keep counting past the end and keep
         /// returning false.
         /// </summary>
         public virtual bool MoveNext()
         {
            m_index = m_index + 1;
            return m_index < m_infos.Length;
         }

         /// <summary>
         /// Reading before the first MoveNext or after MoveNext returned false reaches the indexer
         /// with -1 or Length and throws IndexOutOfRangeException.
         /// </summary>
         ConSymbolGroup IEnumerator<ConSymbolGroup>.Current
         {
            get
            {
               return m_infos[m_index];
            }
         }

         public object Current
         {
            get
            {
               return ((IEnumerator<ConSymbolGroup>)this).Current;
            }
         }

         public virtual void Reset()
         {
            m_index = -1;
         }

         /// <summary>
         /// Nothing to free: the enumerator holds only a managed reference to the array.
         /// </summary>
         protected virtual void Dispose(bool disposing)
         {
         }

         public void Dispose()
         {
            Dispose(true);
            GC.SuppressFinalize(this);
         }
      }

      public virtual IEnumerator<ConSymbolGroup> GetEnumerator()
      {
         return new ConSymbolGroupEnumerator(this);
      }

      /// <summary>
      /// The non-generic GetEnumerator goes through here to the virtual generic one, so overriding
      /// GetEnumerator also changes non-generic enumeration.
      /// </summary>
      public virtual IEnumerator EnumerableEnumerator()
      {
         return GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return EnumerableEnumerator();
      }

      /// <summary>
      /// For Length 3, indexes 0, 1 and 2 give wrappers over the first, second and third records,
      /// since pointer arithmetic advances by whole records; -1 and 3 throw.
      /// </summary>
      public ConSymbolGroup this[int i]
      {
         get
         {
            // The returned element wraps a pointer into this array's storage, which the array
            // still owns and frees as a whole, so disposing the element frees nothing.
            if (i < m_array_size && i >= 0)
               return new ConSymbolGroup(m_con_symbol_group_array + i, false);
            else
               throw new IndexOutOfRangeException();
         }
      }

      public int Length
      {
         get
         {
            return m_array_size;
         }
      }

      /// <summary>
      /// Starts empty: Length is 0, so enumeration yields nothing and every index throws.
      /// </summary>
      public ConSymbolGroupArray()
      {
         m_con_symbol_group_array = null;
         m_array_size = 0;
      }

      ~ConSymbolGroupArray()
      {
         Dispose(false);
      }

      /// <summary>
      /// Frees the whole block without an ownership check and clears the pointer; element wrappers
      /// taken earlier then point at freed memory.
      /// </summary>
      private void Release()
      {
         NativeHelpers.DeleteArray(m_con_symbol_group_array);
         m_con_symbol_group_array = null;
      }

      [HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose(bool disposing)
      {
         Release();
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }

   /// <summary>
   /// Reads and writes one native group security record in place; the same owner rule as
   /// ConSymbolGroup decides whether disposal deletes it.
   /// </summary>
   public unsafe class GroupSecurity : IDisposable
   {
      private MT4.ConGroupSec* m_group_security;

      /// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
      private bool m_owner;

      public unsafe GroupSecurity(MT4.ConGroupSec* record, bool owner = true)
      {
         m_group_security = record;
         m_owner = owner;
      }

      public bool Show
      {
         // Native flags are integers: any nonzero value reads as true and writing stores exactly 1
         // or 0, so a stored 2 reads true and becomes 1 if written back.
         get { return m_group_security->show != 0; }
         set { m_group_security->show = value ? 1 : 0; }
      }

      public bool Trade
      {
         get { return m_group_security->trade != 0; }
         set { m_group_security->trade = value ? 1 : 0; }
      }

      public DealingMode Execution
      {
         // Enums are cast straight from and to the native integers with no range check, so an
         // unknown native value comes back as an unnamed enum value and is written back unchanged.
         get { return (DealingMode)m_group_security->exe_mode; }
         set { m_group_security->exe_mode = (int)value; }
      }

      public double CommBase
      {
         get { return m_group_security->commission; }
         set { m_group_security->commission = value; }
      }

      public CommisionType CommType
      {
         get { return (CommisionType)m_group_security->commission_type; }
         set { m_group_security->commission_type = (int)value; }
      }

      public CommisionLotsMode CommLots
      {
         get { return (CommisionLotsMode)m_group_security->commission_lots; }
         set { m_group_security->commission_lots = (int)value; }
      }

      public double CommAgent
      {
         get { return m_group_security->agent_commission; }
         set { m_group_security->agent_commission = value; }
      }

      public int SpreadDiff
      {
         get { return m_group_security->spread_diff; }
         set { m_group_security->spread_diff = value; }
      }

      public CommisionAgentType CommAgentType
      {
         get { return (CommisionAgentType)m_group_security->agent_commission_type; }
         set { m_group_security->agent_commission_type = (int)value; }
      }

      public int LotMin
      {
         get { return m_group_security->lot_min; }
         set { m_group_security->lot_min = value; }
      }

      public int LotMax
      {
         get { return m_group_security->lot_max; }
         set { m_group_security->lot_max = value; }
      }

      public int LotStep
      {
         get { return m_group_security->lot_step; }
         set { m_group_security->lot_step = value; }
      }

      public int IEDeviation
      {
         get { return m_group_security->ie_deviation; }
         set { m_group_security->ie_deviation = value; }
      }

      public bool Confirmation
      {
         get { return m_group_security->confirmation != 0; }
         set { m_group_security->confirmation = value ? 1 : 0; }
      }

      public ClientTradeRights TradeRights
      {
         get { return (ClientTradeRights)m_group_security->trade_rights; }
         set { m_group_security->trade_rights = (int)value; }
      }

      public bool IEQuickMode
      {
         get { return m_group_security->ie_quick_mode != 0; }
         set { m_group_security->ie_quick_mode = value ? 1 : 0; }
      }

      public CloseoutMethod AutoCloseoutMode
      {
         get { return (CloseoutMethod)m_group_security->auto_close_out_mode; }
         set { m_group_security->auto_close_out_mode = (int)value; }
      }

      public double CommTax
      {
         get { return m_group_security->comission_tax; }
         set { m_group_security->comission_tax = value; }
      }

      public CommisionLotsMode CommAgentLots
      {
         get { return (CommisionLotsMode)m_group_security->agent_conmission_mode; }
         set { m_group_security->agent_conmission_mode = (int)value; }
      }

      public bool FreemarginMode
      {
         get { return m_group_security->freemargin_mode != 0; }
         set { m_group_security->freemargin_mode = value ? 1 : 0; }
      }

      /// <summary>
      /// Goes through the properties, so enums print by name where one matches and flags print as
      /// True or False; Show, Trade, CommAgentType, AutoCloseoutMode, CommTax, CommAgentLots and
      /// FreemarginMode are left out.
      /// </summary>
      public override string ToString()
      {
         return String.Format(
            "Dealing Mode: {0}, CommBase: {1}, CommType: {2}, CommLots: {3}, SpreadDiff: {4}, CommAgent: {5}, LotMin: {6}, LotMax: {7}, LotStep: {8}, Confirmation: {9}, ClientTradeRights: {10}, IEDeviation: {11}, IEQuickMode: {12}",
            this.Execution,
            this.CommBase,
            this.CommType,
            this.CommLots,
            this.SpreadDiff,
            this.CommAgent,
            this.LotMin,
            this.LotMax,
            this.LotStep,
            this.Confirmation,
            this.TradeRights,
            this.IEDeviation,
            this.IEQuickMode);
      }

      ~GroupSecurity()
      {
         Dispose(false);
      }

      /// <summary>
      /// Deletes the record only when owned, then clears the pointer, after which the wrapper must
      /// not be read.
      /// </summary>
      private void Release()
      {
         if (m_owner)
             NativeHelpers.Delete(m_group_security);
         m_group_security = null;
      }

      [HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose(bool disposing)
      {
         Release();
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }

   /// <summary>
   /// Unlike the other two array types it takes its block, count and owner flag in the constructor,
   /// so it can also view a block held inside another record without freeing it.
   /// </summary>
   public unsafe class GroupSecurityArray : IEnumerable<GroupSecurity>, IDisposable
   {
      private MT4.ConGroupSec* m_group_security_array;

      /// <summary>False for a wrapper over memory that the record that holds it owns; it frees nothing.</summary>
      private bool m_owner;

      /// <summary>
      /// Stores pointer and size as given; the size sets the indexer's bounds, so it must match the
      /// number of records actually in the block.
      /// </summary>
      public unsafe GroupSecurityArray(MT4.ConGroupSec* array, int size, bool owner = true)
      {
         m_group_security_array = array;
         m_owner = owner;
         m_array_size = size;
      }
      private int m_array_size;

      private class GroupSecurityEnumerator : IEnumerator<GroupSecurity>
      {
         private GroupSecurityArray m_infos;
         private int m_index;

         public GroupSecurityEnumerator(GroupSecurityArray infos)
         {
            m_infos = infos;
            m_index = -1;
         }

         public virtual bool MoveNext()
         {
            m_index = m_index + 1;
            return m_index < m_infos.Length;
         }

         GroupSecurity IEnumerator<GroupSecurity>.Current
         {
            get
            {
               return m_infos[m_index];
            }
         }

         public object Current
         {
            get
            {
               return ((IEnumerator<GroupSecurity>)this).Current;
            }
         }

         public virtual void Reset()
         {
            m_index = -1;
         }

         protected virtual void Dispose(bool disposing)
         {
         }

         public void Dispose()
         {
            Dispose(true);
            GC.SuppressFinalize(this);
         }
      }

      public virtual IEnumerator<GroupSecurity> GetEnumerator()
      {
         return new GroupSecurityEnumerator(this);
      }

      public virtual IEnumerator EnumerableEnumerator()
      {
         return GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return EnumerableEnumerator();
      }

      public GroupSecurity this[int i]
      {
         get
         {
            if (i < m_array_size && i >= 0)
               return new GroupSecurity(m_group_security_array + i, false);
            else
               throw new IndexOutOfRangeException();
         }
      }

      public int Length
      {
         get
         {
            return m_array_size;
         }
      }

      /// <summary>
      /// Leaves m_owner false, so disposing an empty array deletes nothing.
      /// </summary>
      public GroupSecurityArray()
      {
         m_group_security_array = null;
         m_array_size = 0;
      }

      ~GroupSecurityArray()
      {
         Dispose(false);
      }

      /// <summary>
      /// Deletes the block only when owned; element wrappers never own, so only the array can free
      /// the block.
      /// </summary>
      private void Release()
      {
         if (m_owner)
             NativeHelpers.DeleteArray(m_group_security_array);
         m_group_security_array = null;
      }

      [HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose(bool disposing)
      {
         Release();
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }

   /// <summary>
   /// Wraps one native tick record whose time, bid and ask are read and written in place, with the
   /// same owner rule as the other single-record wrappers.
   /// </summary>
   public unsafe class TickInfo : IDisposable
   {
      private MT4.TickInfo* m_tick_info;

      /// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
      private bool m_owner;

      public unsafe TickInfo(MT4.TickInfo* record, bool owner = true)
      {
         m_tick_info = record;
         m_owner = owner;
      }

      /// <summary>
      /// Converts between the native tick_time field and DateTime through NativeHelpers on each get
      /// and set; nothing is cached.
      /// </summary>
      public DateTime TickTime
      {
         get
         {
            return NativeHelpers.ToDateTime(m_tick_info->tick_time);
         }
         set
         {
            m_tick_info->tick_time = NativeHelpers.ToTime32(value);
         }
      }

      public double Bid
      {
         get
         {
            return m_tick_info->bid;
         }
         set
         {
            m_tick_info->bid = value;
         }
      }

      public double Ask
      {
         get
         {
            return m_tick_info->ask;
         }
         set
         {
            m_tick_info->ask = value;
         }
      }

      ~TickInfo()
      {
         Dispose(false);
      }

      private void Release()
      {
         if (m_owner)
             NativeHelpers.Delete(m_tick_info);
         m_tick_info = null;
      }

      [HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose(bool disposing)
      {
         Release();
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }

   /// <summary>
   /// Same layout as ConSymbolGroupArray for tick records: it deletes its whole block on disposal
   /// without an owner check, and its elements are non-owning wrappers into that block.
   /// </summary>
   public unsafe class TickInfoArray : IEnumerable<TickInfo>, IDisposable
   {
      private MT4.TickInfo* m_tick_info_array;
      private int m_array_size;

      private class TickInfoEnumerator : IEnumerator<TickInfo>
      {
         private TickInfoArray m_infos;
         private int m_index;

         public TickInfoEnumerator(TickInfoArray infos)
         {
            m_infos = infos;
            m_index = -1;
         }

         public virtual bool MoveNext()
         {
            m_index = m_index + 1;
            return m_index < m_infos.Length;
         }

         TickInfo IEnumerator<TickInfo>.Current
         {
            get
            {
               return m_infos[m_index];
            }
         }

         public object Current
         {
            get
            {
               return ((IEnumerator<TickInfo>)this).Current;
            }
         }

         public virtual void Reset()
         {
            m_index = -1;
         }

         protected virtual void Dispose(bool disposing)
         {
         }

         public void Dispose()
         {
            Dispose(true);
            GC.SuppressFinalize(this);
         }
      }

      public virtual IEnumerator<TickInfo> GetEnumerator()
      {
         return new TickInfoEnumerator(this);
      }

      public virtual IEnumerator EnumerableEnumerator()
      {
         return GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return EnumerableEnumerator();
      }

      public TickInfo this[int i]
      {
         get
         {
            // Valid indexes run from 0 to Length minus one; for Length 0, as the parameterless
            // constructor leaves it, every index throws.
            if (i < m_array_size && i >= 0)
               return new TickInfo(m_tick_info_array + i, false);
            else
               throw new IndexOutOfRangeException();
         }
      }

      public int Length
      {
         get
         {
            return m_array_size;
         }
      }

      public TickInfoArray()
      {
         m_tick_info_array = null;
         m_array_size = 0;
      }

      ~TickInfoArray()
      {
         Dispose(false);
      }

      private void Release()
      {
         NativeHelpers.DeleteArray(m_tick_info_array);
         m_tick_info_array = null;
      }

      [HandleProcessCorruptedStateExceptions]
      protected virtual void Dispose(bool disposing)
      {
         Release();
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }
}
