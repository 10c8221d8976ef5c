/*
 * Custom exception with the four standard constructors, including the protected serialization
 * constructor that pairs with the Serializable attribute.
 */
namespace Services.Components.RecordingExport {
	using System;
	using System.Runtime.Serialization;

	[Serializable]
	public class ExportException : Exception {
		public ExportException() { }
		public ExportException(string message) : base(message) { }
		public ExportException(string message, Exception inner) : base(message, inner) { }
		protected ExportException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
