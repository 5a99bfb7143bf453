/*
 * Shows the badge for the social network that the provided service reports, and turns the invite
 * button into a Facebook app invite. Start must run before the click handler, since it resolves
 * the service that both SetSocial and OnInviteButtonCLick read.
 */
using System;
using Facebook.Unity;
using UnityEngine;
using BillingModule;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;

public class ATSInvitePopup : BaseNGUIPopup
{
    [Header("Socials")]
    [SerializeField]
    private GameObject vk;
    [SerializeField]
    private GameObject ok;
    [SerializeField]
    private GameObject fb;
    private SocialClientModule.ISocialNetworkService social;
    // Use this for initialization
    protected override void Start()
    {
        base.Start();
        social = ComponentProvider.GetProviderComponent(typeof(SocialClientModule.ISocialNetworkService)) as SocialClientModule.ISocialNetworkService;
        SetSocial(social.SocialNetworkTag);
    }
    /// <summary>
    /// Hides all three badges first, so exactly one stays visible, or none for an unrecognised tag.
    /// </summary>
    private void SetSocial(string tag)
    {
        vk.SetActive(false);
        ok.SetActive(false);
        fb.SetActive(false);

        switch (tag)
        {
            case ("fb"):
                fb.SetActive(true);
                break;
            case ("ok"):
                ok.SetActive(true);
                break;
            case ("vk"):
                vk.SetActive(true);
                break;
        }
    }
    /// <summary>
    /// Only the "fb" tag does anything here: it builds an invite link from the Facebook app id and
    /// passes it to the SDK's mobile app invite.
    /// </summary>
    public void OnInviteButtonCLick()
    {
        if (social.SocialNetworkTag == "fb")
        {
            Uri url = new Uri("https://fb.me/" + FB.AppId);
            FB.Mobile.AppInvite(url);
        }



    }

}
