/*
 * Carries the service reference and button callbacks for the SSO view;
 * SingleSignOnService.DisplaySSO fills only SSOService.
 */
using System;
using TorsaNix.OAuth2;

namespace TorveLix.Perudo.PerudoServices.SSO
{
    public class SSOViewData
    {
        public SingleSignOnService SSOService;
        
        public Action<string, string, Action<bool, OAuthError>> onConnectButton;
        public Action onCancelButton;
    }
}
