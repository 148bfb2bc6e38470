namespace CyneBex {
	/// <summary>
	/// Base for lazily created singletons of T; T needs a public parameterless constructor.
	/// </summary>
	public abstract class ISingletonMx<T> : IDisposableMx where T : class, new() {

		protected static T m_Instance = null;
		private static object m_InstanceLock = new object();

		/// <summary>
		/// The first call creates the instance and later calls return that same object, also when
		/// several threads make the first call at once.
		/// </summary>
		public static T GetInstance() {
			lock( m_InstanceLock ) {
				if( m_Instance == null ) {
					m_Instance = new T();
				}
				return m_Instance;
			}
		}
	}
}
