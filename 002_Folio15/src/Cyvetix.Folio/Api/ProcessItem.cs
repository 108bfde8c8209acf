using System;
using System.IO;

using Cymetra.Assets;

using Cyvetix.Folio.Parsers;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Process item.
    /// </summary>
    public class ProcessItem : ParserBase
    {
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the process file path.
        /// </summary>
        /// <value>The process file path.</value>
        protected string ProcessFilePath
        {
            get
            {
                // The marker file lives inside Path and is named "processed-" plus Id. For
                // example, Id "a1" gives Path/processed-a1. Path.Combine throws if Path is null.
                return System.IO.Path.Combine (Path, "processed-" + Id);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance supports processing.
        /// </summary>
        /// <value><c>true</c> if this instance supports processing; otherwise, <c>false</c>.</value>
        protected virtual bool SupportsProcessing
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Handles the processing.
        /// </summary>
        /// <returns><c>true</c>, if processing was handled, <c>false</c> otherwise.</returns>
        /// <param name="status">Status.</param>
        protected virtual bool HandleProcessing(ref ProcessingStatus status)
        {
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is processed.
        /// </summary>
        /// <value><c>true</c> if this instance is processed; otherwise, <c>false</c>.</value>
        public bool IsProcessed
        {
            // Reading this property can write to disk. If no marker exists and the type does not
            // support processing, the marker is created at once and the item counts as processed.
            get
			{
                if (!File.Exists (ProcessFilePath))
				{
					if (!SupportsProcessing)
					{
                        File.WriteAllText (ProcessFilePath, DateTime.Now.ToString ());
						return true;
					}
					return false;
				}
				return true;
			}
        }

        /// <summary>
        /// Pre-process given the asset list.
        /// </summary>
        /// <returns><c>true</c>, if process was successful, <c>false</c> otherwise.</returns>
        /// <param name="status">Status.</param>
        public bool Process(ref ProcessingStatus status)
        {
            var success = true;
            // An item that already has a marker returns true without running the handler. The
            // marker is written only after HandleProcessing succeeds, so a failed item is tried
            // again on the next call.
            if (!IsProcessed)
			{
                success = HandleProcessing (ref status);
                if (success)
				{
                    File.WriteAllText (ProcessFilePath, DateTime.Now.ToString ());
				}
			}
            return success;
        }

        /// <summary>
        /// Resets the processed marker giving priority to process next time
        /// </summary>
        public void ResetProcessedMarker()
		{
            // File.Delete does nothing when the marker is missing. After the marker is removed,
            // the next Process call runs the handler again.
            File.Delete (ProcessFilePath);
		}
    }
}
