/*
 * Defines the exception that signals a failed update, with message, inner-exception and
 * serialization constructors that all pass straight through to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Syrilix.SharePoint.UI.Administration.Lists.Exceptions
{
	[Serializable]
	public class UpdateFailedException : Exception
  {
	  public UpdateFailedException()
	  {
	  }

	  public UpdateFailedException(string message) : base(message)
	  {
	  }

	  public UpdateFailedException(string message, Exception innerException) : base(message, innerException)
	  {
	  }

	  protected UpdateFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
	  {
	  }
  }
}
