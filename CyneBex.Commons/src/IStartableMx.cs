namespace CyneBex {
	/// <summary>
	/// Start and Stop are meant to be called as a pair.
	/// </summary>
	public interface IStartableMx {

		void Start();
		void Stop();

	}// eof interface IStartableMx
}
