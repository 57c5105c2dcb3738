using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elviria.MT4Net
{
	/// <summary>
	/// The MT4.ConPluginParam structure wrapper.
	/// </summary>
	public unsafe class ConPluginParam : IDisposable
	{
		private MT4.ConPluginParam* m_con_plugin_param;

		/// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
		private bool m_owner;

		public unsafe ConPluginParam(MT4.ConPluginParam* record, bool owner = true)
		{
			m_con_plugin_param = record;
			m_owner = owner;
		}

		public ConPlugin Plugin
		{
			// The plugin field is embedded in this structure, so the returned wrapper addresses
			// memory inside it and depends on it staying allocated.
			get { return new ConPlugin(&m_con_plugin_param->plugin, false); }
		}


		public PluginCfgArray Params
		{
			get
			{
				// The parameter block is reached through an API helper rather than direct field
				// access.
				MT4.PluginCfg* infos = API.WrapperConPluginParam_get_params(m_con_plugin_param);
				// The element count comes from the structure's own total field. The array wrapper
				// trusts it as the number of readable entries.
				int size = m_con_plugin_param->total;
				return new PluginCfgArray(infos, size);
			}
		}
		/// <summary>
		/// D-tor.
		/// </summary>
		~ConPluginParam()
		{
			Dispose(true);
		}

		/// <summary>
		/// C-tor.
		/// </summary>
		public ConPluginParam()
		{
			m_con_plugin_param = null;
		}

		/// <summary>
		/// Free the native structure.
		/// </summary>
		private void Release()
		{
			if (m_owner)
				API.WrapperDelete(m_con_plugin_param);
			// Cleared so the freed address is not kept in the object.
			m_con_plugin_param = null;
		}

		/// <summary>
		/// Free the native structure on finalization.
		/// </summary>
		private void Destroy()
		{
			if (m_owner)
				API.WrapperDelete(m_con_plugin_param);
			m_con_plugin_param = null;
		}

		/// <summary>
		/// Dispose of the resources correctly.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both branches release the structure with the same call.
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
			// Suppressing finalization stops the finalizer from freeing the structure again after
			// Dispose.
			GC.SuppressFinalize(this);
		}
	}
}
