/*
 * Runs sign-up and sign-in as a chain of popups. The confirm and cancel callbacks of each popup
 * start the next step or go back one step. One popupView is shared by the opening question, the
 * wait spinner and every alert, so each Prepare replaces what it was showing. Every
 * SingleSignOnService call is bracketed by WaitPopup and HideWaitPopup. Cancelling the first
 * question or the email entry calls Abort; later steps go back one popup. Each step also reports a
 * screen name to ScreenService.
 */
using TorsaNix.Foundation;
using TorsaNix.OAuth2;
using TorveLix.Perudo.PerudoServices.Analytics;
using quarefen.tools.animation;
using quarefen.VSS;
using quarefen.VSS.defaults;
using System;
using UnityEngine;

namespace TorveLix.Perudo.PerudoServices.SSO
{
    public class SingleSignOnView : View<SSOViewData>
    {
        /// <summary>
        /// All three services are filled in Prepare. Show uses ls right away, so Prepare has to run
        /// before Show.
        /// </summary>
        private SingleSignOnService SSOService;
        private ScreenService screenService;
        private LanguageService ls;

        [SerializeField] private PopupView popupView;
        [SerializeField] private MailPopup emailForNewAccount;
        [SerializeField] private LoginPopup loginAndPasswordForNewAccount;
        [SerializeField] private InputPopup askForEmailOrLogin;
        [SerializeField] private PasswordPopup askForPassword;

        private void Awake()
        {
        }

        public override void Prepare(SSOViewData data)
        {
            SSOService = data.SSOService;
            ls = Services.Instance.GetService<LanguageService>();
            screenService = Services.Instance.GetService<ScreenService>();
        }

        public override void Show()
        {
            StartProcess();
        }

        /// <summary>
        /// Deactivates only this object; any popup still open stays as it is.
        /// </summary>
        public override void Hide()
        {
            gameObject.SetActive(false);
        }

        private void StartProcess()
        {
            popupView.Prepare(new PopupViewData()
            {
                popupType = PopupType.cancelableDialog,
                message = ls.GetString("account_question"),
                titleText = ls.GetString("signin"),
                yesText = ls.GetString("yes"),
                noText = ls.GetString("no")
            });

            // The first callback gets the yes/no answer: yes goes to sign-in, no to account
            // creation. The second callback is cancel, which aborts the service.
            popupView.Show(
                (accountAlreadyExists) =>
                {
                    if (accountAlreadyExists)
                        AskForEmailOrLogin();
                    else
                        CreateNewAccount();
                },
                () =>
                {
                    SSOService.Abort();
                });
        }

        private void CreateNewAccount()
        {
            emailForNewAccount.Show((email, newsletter) =>
            {
                // The email format is checked locally before any server call. When it fails, an
                // error alert is shown and the email popup stays open for another try.
                if (!SSOService.IsEmail(email))
                {
                    screenService.SetScreen(Screens.authentification_flow_error, Context.menu, ScreenPreviousNavAction.click_validation_button);
                    popupView.Prepare(new PopupViewData()
                    {
                        popupType = PopupType.cancelableAlert,
                        titleText = ls.GetString("errorConnect"),
                        message = ls.GetString("feedback_mail"),
                        yesText = ls.GetString("ok")
                    });
                    popupView.Show();
                    return;
                }

                WaitPopup();

                // The wait popup is hidden before any alert is prepared, because hiding it
                // afterwards would hide that alert.
                SSOService.DoesEmailExists(email, (alreadyExists) =>
                {
                    HideWaitPopup();

                    if (alreadyExists)
                    {
                        screenService.SetScreen(Screens.authentification_flow_error, Context.menu, ScreenPreviousNavAction.click_validation_button);
                        popupView.Prepare(new PopupViewData()
                        {
                            popupType = PopupType.cancelableAlert,
                            titleText = ls.GetString("errorConnect"),
                            message = ls.GetString("email_taken"),
                            yesText = ls.GetString("ok")
                        });
                        popupView.Show();
                        return;
                    }
                    screenService.SetScreen(Screens.authentification_flow_signupemail, Context.menu, ScreenPreviousNavAction.click_validation_button);
                    emailForNewAccount.Hide();
                    // The email popup is hidden only when the address is free; the email and
                    // newsletter choice are passed on to the next step.
                    AskForLoginAndPasswordCreation(email, newsletter);
                });
            }, () =>
            {
                SSOService.Abort();
            });
        }

        private void AskForLoginAndPasswordCreation(string email, bool newsletter)
        {
            loginAndPasswordForNewAccount.Show((login, password) =>
            {
                screenService.SetScreen(Screens.authentification_flow_loginpassword, Context.menu, ScreenPreviousNavAction.click_validation_button);
                SubscribeUser(email, newsletter, login, password);
            }, () =>
            {
                // Going back hides this popup and starts CreateNewAccount again, so the email is
                // asked for again.
                loginAndPasswordForNewAccount.Hide();
                CreateNewAccount();
            });
        }

        /// <summary>
        /// Creates the account on the server. On success, once its alert is confirmed, it signs in
        /// with the email and the new password, so the user does not have to log in separately.
        /// </summary>
        private void SubscribeUser(string email, bool newsletter, string login, string password)
        {
            WaitPopup();

            SSOService.SubscribeUser(email, newsletter, login, password, (success, error) =>
            {
                HideWaitPopup();

                if (success)
                {
                    popupView.Prepare(new PopupViewData()
                    {
                        popupType = PopupType.alert,
                        titleText = ls.GetString("success_subscribe"),
                        message = ls.GetString("verify_mail"),
                        yesText = ls.GetString("ok"),
                    });
                    // AuthenticateUser runs once the success alert is confirmed, so its wait popup
                    // does not replace the alert on the shared popupView.
                    popupView.Show(ok => AuthenticateUser(email, password));
                    // The login popup is hidden only on success; after an error alert it stays
                    // open for another try.
                    loginAndPasswordForNewAccount.Hide();
                }
                else
                {
                    popupView.Prepare(new PopupViewData()
                    {
                        popupType = PopupType.cancelableAlert,
                        titleText = ls.GetString("errorConnect"),
                        message = ls.GetString(error),
                        yesText = ls.GetString("ok"),
                    });
                    popupView.Show();
                }
            });
        }

        private void AskForEmailOrLogin()
        {
            screenService.SetScreen(Screens.authentification_flow_login, Context.menu, ScreenPreviousNavAction.click_existing_account_button);
            askForEmailOrLogin.Show(emailOrLogin =>
            {
                // A single field takes either form: IsEmail chooses which existence check runs and
                // which error key appears. The wait popup is shown before the branch, so both
                // callbacks must hide it.
                bool isEmail = SSOService.IsEmail(emailOrLogin);
                WaitPopup();
                if (isEmail)
                {
                    SSOService.DoesEmailExists(emailOrLogin, alreadyExists =>
                    {
                        HideWaitPopup();
                        if (alreadyExists)
                        {
                            askForEmailOrLogin.Hide();
                            // The isEmail flag is passed on so password recovery knows which kind
                            // of identifier it has.
                            AskForPassword(emailOrLogin, isEmail);
                        }
                        else
                        {
                            screenService.SetScreen(Screens.authentification_flow_error, Context.menu, ScreenPreviousNavAction.click_validation_button);
                            popupView.Prepare(new PopupViewData()
                            {
                                popupType = PopupType.cancelableAlert,
                                message = ls.GetString("email_not_registered"),
                                titleText = ls.GetString("errorConnect"),
                                yesText = ls.GetString("ok")
                            });
                            popupView.Show();
                        }
                    });
                }
                else
                {
                    SSOService.DoesLoginExists(emailOrLogin, alreadyExists =>
                    {
                        HideWaitPopup();
                        if (alreadyExists)
                        {
                            askForEmailOrLogin.Hide();
                            AskForPassword(emailOrLogin, isEmail);
                        }
                        else
                        {
                            screenService.SetScreen(Screens.authentification_flow_error, Context.menu, ScreenPreviousNavAction.click_validation_button);
                            popupView.Prepare(new PopupViewData()
                            {
                                popupType = PopupType.cancelableAlert,
                                message = ls.GetString("login_not_registered"),
                                titleText = ls.GetString("errorConnect"),
                                yesText = ls.GetString("ok")
                            });
                            popupView.Show();
                        }
                    });
                }
            }, () =>
            {
                askForEmailOrLogin.Hide();
                // Cancelling here returns to the opening account question.
                StartProcess();
            });
        }

        private void AskForPassword(String emailOrLogin, bool isEmail)
        {
            screenService.SetScreen(Screens.authentification_flow_password, Context.menu, ScreenPreviousNavAction.click_validation_button);
            // Three callbacks: submit the password, request password recovery, or go back to the
            // identifier entry.
            askForPassword.Show(password =>
            {
                AuthenticateUser(emailOrLogin, password);
            }, () =>
            {
                RecoverPassword(emailOrLogin, isEmail);
            }, () =>
            {
                askForPassword.Hide();
                AskForEmailOrLogin();
            });
        }

        /// <summary>
        /// Called with either an email or a login.
        /// </summary>
        private void AuthenticateUser(string emailOrLogin, string password)
        {
            WaitPopup();
            SSOService.Authenticate(emailOrLogin, password, (success, error) =>
            {
                HideWaitPopup();

                if (success)
                {
                    popupView.Prepare(new PopupViewData()
                    {
                        popupType = PopupType.alert,
                        titleText = ls.GetString("signin"),
                        message = ls.GetString("successConnect"),
                        yesText = ls.GetString("ok"),
                    });
                    popupView.Show();
                    // Only success hides the password popup; on failure it stays open behind the
                    // alert.
                    askForPassword.Hide();
                }
                else
                {
                    screenService.SetScreen(Screens.authentification_flow_error, Context.menu, ScreenPreviousNavAction.click_validation_button);
                    // Fetches the same LanguageService that the ls field already holds; this local
                    // variable shadows the field.
                    LanguageService ls = Services.Instance.GetService<LanguageService>();
                    popupView.Prepare(new PopupViewData()
                    {
                        popupType = PopupType.cancelableAlert,
                        titleText = ls.GetString("errorConnect"),
                        message = ls.GetString("login_" + error.status),
                        yesText = ls.GetString("ok")
                    });
                    popupView.Show();
                }
            });
        }

        private void RecoverPassword(string emailOrLogin, bool isEmail)
        {
            WaitPopup();
            SSOService.RecoverPassword(emailOrLogin, isEmail, (success) =>
            {
                HideWaitPopup();
                // Both outcomes only prepare an alert, and one Show after the branch displays it.
                // The password popup stays open in either case.
                if (success)
                {
                    popupView.Prepare(new PopupViewData()
                    {
                        popupType = PopupType.cancelableAlert,
                        titleText = ls.GetString("signin"),
                        message = ls.GetString("validation_email_sent"),
                        yesText = ls.GetString("ok"),
                    });
                }
                else
                {
                    popupView.Prepare(new PopupViewData()
                    {
                        popupType = PopupType.cancelableAlert,
                        titleText = ls.GetString("errorConnect"),
                        message = ls.GetString("passwordRecoverFail"),
                        yesText = ls.GetString("ok")
                    });
                }
                popupView.Show();
            });
        }

        private void WaitPopup()
        {
            // A loading popup with no callbacks. It stays until HideWaitPopup hides the shared
            // popupView.
            popupView.Prepare(new PopupViewData()
            {
                popupType = PopupType.loading,
                message = ls.GetString("wait"),
                titleText = ls.GetString("signin"),
            });
            popupView.Show();
        }
        private void HideWaitPopup()
        {
            // Hides the shared popupView whatever it is showing at the moment, not only the wait
            // popup.
            popupView.Hide();
        }
    }
}
