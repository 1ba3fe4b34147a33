using System.IO;
using System.Runtime.CompilerServices;
using System.ServiceModel;

namespace NextHostSrv {
    [ServiceContract]
    public interface IFileManager {
        /// <summary>
        /// Returns the file contents as a stream; the caller owns and must close it.
        /// </summary>
        [OperationContract]
        System.IO.Stream DownloadFile(string FileName);

        /// <summary>
        /// The incoming stream is the request body and can be read only once.
        /// </summary>
        [OperationContract]
        Stream UploadFile(string fileName, Stream uploadStream);
    }
}
