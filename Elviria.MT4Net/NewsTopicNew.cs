/*
 * Maps the fields of a native news-topic record in place through a pointer. It uses word indexes
 * for the 32-bit fields and a byte offset for the 64-bit time. Dispose(true) frees the record
 * through Module1.delete.
 */
using System;

namespace Elviria.MT4Net
{
	public unsafe class  NewsTopicNew: IDisposable
	{
		protected virtual void  Dispose(bool disposing)
		{
			if (disposing)
				ReleaseNative();
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		public uint key { 
			get { return *((uint*)m_newstopicnew); }
			set { *((uint*)m_newstopicnew) = value; }
		}

		public uint language {
			get { return *((uint*)m_newstopicnew + 1); } 
			set { *((uint*)m_newstopicnew + 1) = value; }
		}

		public uint flags {
			get { return *((uint*)m_newstopicnew + 258); }
			set { *((uint*)m_newstopicnew + 258) = value; }
		}

		public uint body_len {
			get { return *((uint*)m_newstopicnew + 260); }
			set { *((uint*)m_newstopicnew + 260) = value; }
		}

		/// <summary>
		/// The time is a 64-bit value at byte 1172. The getter keeps only its low 32 bits, so a
		/// stored 4294967301 reads as 5, and the setter sign-extends the int.
		/// </summary>
		public int datetime {
			get { return (int) (*(long*)((Byte*)m_newstopicnew + 1172)); }
			set { *(long*)((Byte*)m_newstopicnew + 1172) = value; }
		}

		public int languages_list {
			get { return *((int*)m_newstopicnew + 261); }
			set { *((int*)m_newstopicnew + 261) = value; }
		}

		void ReleaseNative()
		{
			Module1.delete(m_newstopicnew);
			m_newstopicnew = (MT4.NewsTopicNew*) 0;
		}

		public MT4.NewsTopicNew *ToAPI()
		{
			return m_newstopicnew;
		}

		MT4.NewsTopicNew *m_newstopicnew;
	}
}
