using System;

namespace LearnAzureBackend.Responses
{
    public class LibraryResponse : ILAResponseObject
    {
		public string Content { get; set; }

		public string ExamName { get; set; }

		// For android gets the Url location
		// For iOS indicator of device that needs to be synchronized
		public string Url { get; set; }
        
        /// <summary>
        /// Null when the server did not set a creation time.
        /// </summary>
        public DateTime? CreatedAt { get; set; }

        public string AutorEmail { get; set; }

        public string Version { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Nullable, so null means the server did not state an outcome, distinct from false.
        /// </summary>
        public bool? IsSuccess { get; set; }

        public LibraryResponse()
        { }
    }
}
