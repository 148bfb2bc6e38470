/*
 * A thread-safe name-to-object registry that is also a per-class singleton through its base, with
 * every access locking the dictionary. Subclasses add behaviour by overriding Register or
 * Unregister. Cleanup unregisters each key in turn, so any override of Unregister also runs during
 * teardown, and then drops the dictionary.
 */
using System;
using System.Collections.Generic;

using CyneBex.Kernel.Logging;

namespace CyneBex {

	public abstract class IRegistryMx<T,SingletonClass> : ISingletonMx<SingletonClass> where SingletonClass : class, new() {

		// map entry contains name <> registry object
		private Dictionary<string,T> m_RegisteredObjects;

		public IRegistryMx() {
			m_RegisteredObjects = new Dictionary<string,T>();
		}

		protected override void DoCleanupManagedResources() {
			lock( m_RegisteredObjects ) {
				// Keys are copied to an array first because Unregister removes entries while the
				// loop runs; re-entering the same lock on this thread is allowed.
				string[] allKeys = GetAllKeys();
				foreach( string key in allKeys ) {
					Unregister( key );
				}
				m_RegisteredObjects = null;

			}
		}

		protected override void DoCleanupUnmanagedResources() {
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException when the name is already registered, so a name
		/// must be unregistered before it is reused.
		/// </summary>
		public virtual void Register(string name, T registryObject) {
			lock( m_RegisteredObjects ) {
				m_RegisteredObjects.Add( name, registryObject );
			}
		}

		// override this method, for additional cleanup!
		public virtual void Unregister(string name) {
			// Removing an unknown name does nothing.
			lock( m_RegisteredObjects ) {
				m_RegisteredObjects.Remove( name );
			}
		}

		/// <summary>
		/// Returns default(T), which is null for reference types, when the name is unknown or the
		/// registry has been cleaned up.
		/// </summary>
		public T GetObject(string name) {
			// The field is read into a local once, so the null check and the lock use the same
			// dictionary even if cleanup sets the field to null meanwhile.
			Dictionary<string,T> registeredObjects = m_RegisteredObjects;
			if( registeredObjects==null ) {
				return default(T);
			}
			lock( registeredObjects ) {
				if( registeredObjects.ContainsKey( name ) ) {
					return registeredObjects[name];
				} else {
					return default(T);
				}
			}
		}

		public String[] GetAllKeys() {
			lock( m_RegisteredObjects ) {
				String[] allKeys = new String[m_RegisteredObjects.Count];
				m_RegisteredObjects.Keys.CopyTo( allKeys, 0 ); 
				return allKeys;
			}

		}

		public T[] GetAllObjects() {
			lock( m_RegisteredObjects ) {
				T[] allObjects = new T[m_RegisteredObjects.Count];
				m_RegisteredObjects.Values.CopyTo( allObjects, 0 );
				return allObjects;
			}
		}

		public bool HasObjects() {
			if( m_RegisteredObjects==null ) {
				return false;
			}
			lock( m_RegisteredObjects ) {
				return m_RegisteredObjects.Count > 0;
			}
		}

	}
}
