using System.IO;
using System.ServiceModel;

namespace NextHostSrv
{
    /// <summary>
    /// A Windows Communication Foundation (WCF) contract that manages upload and
    /// download of files. Files are identified by their remote name.
    /// </summary>
    [ServiceKnownType(typeof(StreamUploadResult))]
    [ServiceContract]
    public interface IFileManager
    {

        /// <summary>
        /// Download a binary file into a stream.
        /// Returns the file contents as a stream; the caller owns and must close it.
        /// </summary>
        /// <param name="FileName">
        /// A file to fetch. 
        /// </param>
        /// <returns>
        /// The stream instance.
        /// </returns>
        [OperationContract]
        Stream DownloadFile(string FileName);

        /// <summary>
        /// Upload a binary file to the service, using the streaming transfer mode.
        /// The incoming stream is the request body and can be read only once.
        /// </summary>
        /// <param name="fileName">
        /// The name of the file to upload.
        /// </param>
        /// <param name="uploadStream">
        /// A stream to read the file from.
        /// </param>
        /// <returns>
        /// A stream with the result of the upload operation. 
        /// </returns>
        [OperationContract]
        Stream UploadFile(string fileName, Stream uploadStream);
    }
}
