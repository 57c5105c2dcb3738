/*
 * Wraps a native group-command block held in m_group_command_info and reads and writes its fields
 * at fixed byte offsets. Dispose, whether called directly or through the finalizer, always passes
 * the pointer to delete and then clears it, because this wrapper keeps no ownership flag.
 */
using MT4;
using System;
using System.Runtime.ExceptionServices;
using static Elviria.MT4Net.Module1;
namespace Elviria.MT4Net
{
	public class GroupCommandInfo : IDisposable
	{
		private unsafe MT4.GroupCommandInfo* m_group_command_info = null;
		public unsafe int Len
		{
			get
			{
				return *(int*)((IntPtr)m_group_command_info + 0);
			}
			set
			{
				*(int*)((IntPtr)m_group_command_info + 0) = value;
			}
		}

		public unsafe int Leverage
		{
			get
			{
				return *(int*)((IntPtr)m_group_command_info + 21);
			}
			set
			{
				*(int*)((IntPtr)m_group_command_info + 21) = value;
			}
		}

		public unsafe GroupCommand Command
		{
			get
			{
				// Command is a single signed byte at offset 4, cast to and from GroupCommand, so
				// an unchecked write truncates any value outside -128..127.
				return (GroupCommand)(*(SByte*)((IntPtr)m_group_command_info + 4));
			}
			set
			{
				*(SByte*)((IntPtr)m_group_command_info + 4) = (SByte)value;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing) {
				delete(m_group_command_info);
				m_group_command_info = null;
			}
			else {
				delete(m_group_command_info);
				m_group_command_info = null;
			}
		}

		public unsafe MT4.GroupCommandInfo* ToAPI()
		{
			return m_group_command_info;
		}

		/// <summary>Dispose the wrapper</summary>
		public void Dispose() 
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		~GroupCommandInfo()
		{
			Dispose(false);
		}
	}
}
