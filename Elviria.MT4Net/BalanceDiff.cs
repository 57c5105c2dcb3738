/*
 * Exposes a native balance-difference record through a raw pointer and reads and writes its fields
 * in place, with no copy kept in managed memory; Dispose frees the record through Module1.delete.
 */
using System;

namespace Elviria.MT4Net
{
	public unsafe class  BalanceDiff: IDisposable
	{
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
				ReleaseNative();
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		public int login {
			get { return *((int*)m_balance_diff); }
			set { *((int*)m_balance_diff) = value; }
		}

		public Double diff {
			// diff starts one int past login, at byte 4, so the double directly follows the 32-bit
			// login with no padding.
			get { return *(double*)((int*)m_balance_diff + 1); }
			set { *(double*)((int*)m_balance_diff + 1) = value; }
		}
		void ReleaseNative()
		{
			Module1.delete(m_balance_diff);
			m_balance_diff = (MT4.BalanceDiff*)0;
		}

		public MT4.BalanceDiff* ToAPI()
		{
			return m_balance_diff;
		}

		MT4.BalanceDiff *m_balance_diff;
	}
}
