using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elviria.MT4Net
{
	/// <summary>
	/// The MT4.ConGroupMargin structure wrapper.
	/// </summary>
	public unsafe partial class GroupMargin : IDisposable
	{
		/// <summary>
		/// Every property reads and writes straight through this pointer, so changes land in native
		/// memory.
		/// </summary>
		private MT4.ConGroupMargin* m_group_margin;

		/// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
		private bool m_owner;

		public unsafe GroupMargin(MT4.ConGroupMargin* record, bool owner = true)
		{
			m_group_margin = record;
			m_owner = owner;
		}

		public double SwapLong
		{
			get { return m_group_margin->m_swap_long; }
			// Written directly into the native structure. No copy is kept on the managed side.
			set { m_group_margin->m_swap_long = value; }
		}

		public double SwapShort
		{
			get { return m_group_margin->m_swap_short; }
			set { m_group_margin->m_swap_short = value; }
		}

		public double MarginDivider
		{
			get { return m_group_margin->m_margin_divider; }
			set { m_group_margin->m_margin_divider = value; }
		}

		/// <summary>
		/// The string representation.
		/// </summary>
		public override string ToString()
		{
			// Symbol is read from another part of this partial class.
			return string.Format("Symbol: {0}, SwapLong: {1}, SwapShort: {2}, MarginDivider: {3}", Symbol, m_group_margin->m_swap_long, m_group_margin->m_swap_short, m_group_margin->m_margin_divider);
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		private void Release()
		{
			if (m_owner)
				API.WrapperDelete(m_group_margin);
			// Cleared after freeing so the object does not keep a dangling address.
			m_group_margin = null;
		}

		private void Destroy()
		{
			if (m_owner)
				API.WrapperDelete(m_group_margin);
			m_group_margin = null;
		}

		/// <summary>
		/// Dispose of the resources correctly.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both paths release the structure the same way.
			if (disposing)
			{
				Release();
			}
			else
			{
				Destroy();
			}
		}

		/// <summary>
		/// Dispose of the resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Suppressing finalization after Dispose prevents a second release by the finalizer.
			GC.SuppressFinalize(this);
		}
	}
}
