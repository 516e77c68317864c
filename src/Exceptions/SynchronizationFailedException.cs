/*
 * Defines the exception raised when a synchronization fails. Its four constructors pass straight
 * to Exception, and the protected one lets the Serializable type be rebuilt when it is
 * deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace Syrilix.SharePoint.UI.Administration.Lists.Exceptions
{
	[Serializable]
	public class SynchronizationFailedException : Exception
  {
	  public SynchronizationFailedException()
	  {
	  }

	  public SynchronizationFailedException(string message) : base(message)
	  {
	  }

	  public SynchronizationFailedException(string message, Exception innerException) : base(message, innerException)
	  {
	  }

	  protected SynchronizationFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
	  {
	  }
  }	
}
