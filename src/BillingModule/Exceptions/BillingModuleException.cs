/*
 * Internal billing exceptions. The two subclasses let callers handle a missing provider and a
 * failed provider construction separately, while catching BillingModuleException covers all three.
 */
using System;

namespace BillingModule.Exceptions
{
  internal class BillingModuleException : Exception
  {
    public BillingModuleException()
    {
    }

    public BillingModuleException(string message) : base(message)
    {
    }
  }

  internal class ProviderNotImplementedException : BillingModuleException
  {
    public ProviderNotImplementedException()
    {
    }

    public ProviderNotImplementedException(string message) : base(message)
    {
    }
  }

  internal class BillingModuleProviderException : BillingModuleException
  {
    public BillingModuleProviderException()
    {
    }

    public BillingModuleProviderException(string message) : base(message)
    {
    }
  }
}
