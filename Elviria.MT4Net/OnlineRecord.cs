/*
 * Wraps one native online-user record by pointer and gives read-write properties for its counter,
 * reserved field, login and IP. The owner flag set at construction decides whether Dispose frees
 * the struct with Module1.delete. Either way the pointer is nulled, so the wrapper cannot be used
 * afterwards.
 */
using System;
using System.Runtime.InteropServices;
namespace Elviria.MT4Net
{
    public unsafe partial class OnlineRecord : IDisposable
    {
        MT4.OnlineRecord* m_online_record;

        /// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
        private bool m_owner;

        /// <summary>
        /// owner defaults to true. OnlineRecordArray passes false, so disposing an element wrapper
        /// leaves the array's block intact.
        /// </summary>
        public unsafe OnlineRecord(MT4.OnlineRecord* record, bool owner = true)
        {
            m_online_record = record;
            m_owner = owner;
        }
        
        // ordinal position of user in list (from 0)
        public System.Int32 Counter
        {
            // Setters write straight into the native struct, so the change shows at once through
            // ToAPI.
            get { return m_online_record->counter; }
            set { m_online_record->counter = value; }
        }
        // always 0 - reserved for the future
        public System.Int32 Reserved
        {
            get { return m_online_record->reserved; }
            set { m_online_record->reserved = value; }
        }
        // trader's login
        public System.Int32 Login
        {
            get { return m_online_record->login; }
            set { m_online_record->login = value; }
        }
        // IP address
        public System.UInt32 IP
        {
            get { return m_online_record->ip; }
            set { m_online_record->ip = value; }
        }
        public override string ToString()
        {
            // IP is printed as its raw unsigned integer, not in dotted form.
            return string.Format("Counter: {0}, Login: {1}, IP: {2}, Group: {3}", m_online_record->counter, m_online_record->login, m_online_record->ip, this.Group);
        }
        void Delete()
        {
            // For a non-owner the pointer lies inside a block that the array frees as a whole with
            // delete_array, so only the field is cleared.
            if (m_owner)
                Elviria.MT4Net.Module1.delete(m_online_record);
            m_online_record = null;
        }
        /// <summary>
        /// Returns the pointer as is. It stays valid only while its owner, either this wrapper or
        /// the array, is not disposed.
        /// </summary>
        public MT4.OnlineRecord* ToAPI()
        {
            return m_online_record;
        }
        private void InternalDelete()
        {
            if (m_owner)
                Elviria.MT4Net.Module1.delete(m_online_record);
            m_online_record = null;
        
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions] protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool bDisposing)
        {
            if(bDisposing)
                Delete();
            else
                InternalDelete();
            
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
