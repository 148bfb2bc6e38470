using System;
namespace CyneBex {
	/// <summary>Proper handling of IDisposable</summary>
	[Serializable]
	public abstract class IDisposableMx : IDisposable {
		private object m_LockObject = new object();
		/// <summary>
		/// Volatile lets IsDisposed read without the lock.
		/// </summary>
		private volatile bool m_Disposed;

		/// <summary>Disposes this instance</summary>
		/// <param name="disposing">Whether we are disposing</param>
		private void Dispose(bool disposing) {
		
			lock (m_LockObject) {
				if (!m_Disposed){
					// Set before cleanup, so a throwing cleanup is never retried by a later
					// Dispose or the finalizer.
					m_Disposed = true;
					// The finalizer skips managed cleanup, since referenced objects may already be
					// finalized.
					if (disposing){
						DoCleanupManagedResources();
					}
					
					DoCleanupUnmanagedResources();
				}
			}
		}

		/// <summary>Disposes this instance</summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>Do cleanup managed resources</summary>
		protected abstract void DoCleanupManagedResources();

		/// <summary>Do cleanup unmanaged resources</summary>
		protected abstract void DoCleanupUnmanagedResources();

		/// <summary>Finalizes this instance</summary>
		~IDisposableMx() {
			Dispose(false);
		}
        public bool IsDisposed(){
            return m_Disposed;
        }
	}
}
