namespace CyneBex {
	/// <summary>
	/// Creates and destroys disposable instances of T by name.
	/// </summary>
	public interface IManagerMx<T> where T : IDisposableMx {

		// Creates a new instance with name
		T Create(string name);
	
		// Destroys an instance with name
		void Destroy(string name);
	
	}// eof interface IManagerMx

}
