/*
 * Wraps either a message or another exception. It forwards the message, stack trace, data, source,
 * help link, equality, hash code, base exception, serialization data and string form to that inner
 * exception, so catch sites see the inner exception's details.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

public class UniversalSqliteException : Exception
{
	/// <summary>
	/// Never null after construction, because both constructors reject null by throwing
	/// NullReferenceException.
	/// </summary>
	private Exception innerSqliteException;

	public override IDictionary Data => innerSqliteException.Data;

	public override string HelpLink
	{
		get
		{
			return innerSqliteException.HelpLink;
		}
		set
		{
			innerSqliteException.HelpLink = value;
		}
	}

	/// <summary>
	/// With the string constructor, this is exactly the message that was passed in.
	/// </summary>
	public override string Message => innerSqliteException.Message;

	public override string Source
	{
		get
		{
			return innerSqliteException.Source;
		}
		set
		{
			innerSqliteException.Source = value;
		}
	}

	public override string StackTrace => innerSqliteException.StackTrace;

	public UniversalSqliteException(string exceptionMessage)
	{
		if (exceptionMessage == null)
		{
			throw new NullReferenceException("UniversalSqliteException.Constructor(string):: argument is null");
		}
		innerSqliteException = new Exception(exceptionMessage);
	}

	public UniversalSqliteException(Exception concreteSQLiteException)
	{
		if (concreteSQLiteException == null)
		{
			throw new NullReferenceException("UniversalSqliteException.Constructor(Exception):: argument is null");
		}
		innerSqliteException = concreteSQLiteException;
	}

	/// <summary>
	/// Equality and hash code come from the inner exception, not from this wrapper.
	/// </summary>
	public override bool Equals(object obj)
	{
		return innerSqliteException.Equals(obj);
	}

	public override Exception GetBaseException()
	{
		return innerSqliteException.GetBaseException();
	}

	public override int GetHashCode()
	{
		return innerSqliteException.GetHashCode();
	}

	public override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		innerSqliteException.GetObjectData(info, context);
	}

	public override string ToString()
	{
		return innerSqliteException.ToString();
	}
}
