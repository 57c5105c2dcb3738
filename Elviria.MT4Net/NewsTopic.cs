/*
 * Wraps a native news-topic record by pointer and maps its fields in place. Key and Time use words
 * 0 and 1, and HasRead, Priority and LanguageID use words 156 to 158 (bytes 624 to 635). Dispose
 * frees the record through Module1.delete on either disposing path.
 */
using System;
using Elviria.MT4Net;

namespace Elviria.MT4Net
{
	public unsafe class NewsTopic : IDisposable
	{
		protected virtual void  Dispose(bool disposing)
		{
			if (disposing)
				this.ReleaseNative();
			else
			{
				this.ReleaseNativeFinal();
			}
		}

		public void  Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The setter stores the same 32 bits through an int cast.
		/// </summary>
		public uint Key {
			get 
			{
				return *((uint*)m_news_topic);
			}
			set
			{
				*((int*)m_news_topic) = (int) value;
			}
		}

		public DateTime Time {
			get
			{
				return Module1.get_datetime(*((int*)m_news_topic + 1));
			}
			set
			{
				*((int*)m_news_topic + 1) = Module1.set_datetime(value);
			}
		}

		/// <summary>
		/// Any nonzero word reads as true; the setter writes exactly 1 or 0.
		/// </summary>
		public Boolean HasRead {
			get
			{
				bool res = *((int*)m_news_topic + 156) != 0;
				return res;
			}
			set
			{
				*((int*)m_news_topic + 156) = value ? 1 : 0;
			}
		}

		public int Priority {
			get
			{
				return *((int*)m_news_topic + 157);
			}
			set
			{
				*((int*)m_news_topic + 157) = value;
			}
		}

		public int LanguageID {
			get
			{
				return *((int*)m_news_topic + 158);
			}
			set
			{
				*((int*)m_news_topic + 158) = value;
			}
		}

		private void  ReleaseNative()
		{
			Module1.delete(m_news_topic);
			m_news_topic = (MT4.NewsTopic*)0;
		}

		public MT4.NewsTopic*ToAPI()
		{
			return m_news_topic;
		}

		private void  ReleaseNativeFinal()
		{
			Module1.delete(m_news_topic);
			m_news_topic = (MT4.NewsTopic*)0;
		}

		MT4.NewsTopic *m_news_topic;
	}
}
