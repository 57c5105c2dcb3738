/*
 * Supports marshalling contexts: marshal_context gathers objects in a clean-up list and, on
 * Dispose, disposes each entry that implements IDisposable in list order, skipping the rest.
 */
using System;
using System.Collections.Generic;

namespace msclr.interop
{
   internal class context_node_base
   {
      public static bool _Needs_Context = true;

      public context_node_base()
      {
      }
   }

   internal class marshal_context : IDisposable
   {
      internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

      public marshal_context()
      {
      }

      private void destruct_instance()
      {
         foreach (object o in _clean_up_list)
         {
            IDisposable disposable = o as IDisposable;
            if (disposable != null)
               disposable.Dispose();
         }
      }

      /// <summary>
      /// Only an explicit Dispose cleans up; with disposing false nothing runs, and the list is not
      /// emptied, so a second Dispose disposes the entries again.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         if (disposing)
            destruct_instance();
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }
}
