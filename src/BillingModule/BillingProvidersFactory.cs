/*
 * Turns a platform value into a provider by looking up a type and calling its parameterless
 * constructor. Unity maps to UnityBillingProvider and Test to TestBillingProvider. The
 * verification table starts empty, so verification lookups return null for every platform.
 */
using System;
using System.Collections.Generic;
using BillingModule.BiilingProviders;
using BillingModule.Exceptions;
using BillingModule.PurchaseVerification;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace BillingModule
{
  public class BillingProvidersFactory : IProvidersFactory
  {
    private readonly Dictionary<BillingModulePlatforms, Type> _billingProviders;
    private readonly Dictionary<BillingModulePlatforms, Type> _billingVerificationProviders;

    public BillingProvidersFactory()
    {
        _billingProviders = new Dictionary<BillingModulePlatforms, Type>
      {
        { BillingModulePlatforms.Unity, typeof (UnityBillingProvider)},
        { BillingModulePlatforms.Test, typeof (TestBillingProvider)}
      };

      _billingVerificationProviders = new Dictionary<BillingModulePlatforms, Type>();
    }

    /// <summary>
    /// An unmapped platform returns null. A constructor failure is rethrown as
    /// BillingModuleProviderException without the original exception.
    /// </summary>
    private object CreateProvider(IDictionary<BillingModulePlatforms, Type> providersDictionary, BillingModulePlatforms platform)
    {
      if (!providersDictionary.ContainsKey(platform))
        return null;
      try
      {
        return Activator.CreateInstance(providersDictionary[platform]);
      }
      catch (Exception)
      {
        throw new BillingModuleProviderException();
      }
    }

    public IBillingProvider CreateBillingProvider(BillingModulePlatforms platform)
    {
      return (IBillingProvider)CreateProvider(_billingProviders, platform);
    }

    public IBillingVerification CreateBillingVerificationProvider(BillingModulePlatforms platform)
    {
      return _billingVerificationProviders.ContainsKey(platform) ? (IBillingVerification)CreateProvider(_billingVerificationProviders, platform) : null;
    }
  }
}
