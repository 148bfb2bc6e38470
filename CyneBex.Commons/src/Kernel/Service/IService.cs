/*
 * Lifecycle operations a service implements: create, start, stop and destroy.
 */
using CyneBex;

namespace CyneBex.Kernel.Service {
	public interface IService {

		void Create();
		void Start();
		void Stop();
		void Destroy();

	}// eof IService
}
