/*
 * Drives the editor login form: it prefills the fields from PlayerPrefs, submits on Enter and
 * switches focus between the two inputs on Tab. OnLogIn saves both values, then asks
 * EditorAdminServerApi for the servers this login may use. On success the form hides itself and
 * hands the list to serverSelectorView. OnExit reverses this by clearing the fields and showing
 * the form again.
 */
using UnityEngine;
using Match3Editor.ServerApi;
using System.Collections.Generic;

namespace Assets.scripts.Match3Editor.Loader
{
    public class Authorize : MonoBehaviour
    {
        [SerializeField] private UIInput loginInput;
        [SerializeField] private UIInput passwordInput;
        [SerializeField] private ServerSelectorView serverSelectorView;

        string usernamePrefs = "EditorUsername";
        string passwordPrefs = "EditorPassword";

        void Start()
        {
            // Both keys must exist; with only one saved, neither field is filled.
            if (PlayerPrefs.HasKey(usernamePrefs) && PlayerPrefs.HasKey(passwordPrefs))
            {
                loginInput.value = PlayerPrefs.GetString(usernamePrefs);
                passwordInput.value = PlayerPrefs.GetString(passwordPrefs);
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                OnLogIn();
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                // Tab moves from the login field to the password field; from anywhere else,
                // including the password field, it goes back to login.
                if (UICamera.selectedObject == loginInput.gameObject)
                    UICamera.selectedObject = passwordInput.gameObject;
                else
                    UICamera.selectedObject = loginInput.gameObject ?? loginInput.gameObject;
            }
        }
        
        public void OnLogIn()
        {
            PlayerPrefs.SetString(usernamePrefs, loginInput.value);
            PlayerPrefs.SetString(passwordPrefs, passwordInput.value);
            // The result arrives through the OnServersLoaded callback, not as a return value.
            var server = new EditorAdminServerApi();
            server.GetAllowedServerList(loginInput.value, passwordInput.value, OnServersLoaded);
        }

        void OnServersLoaded(bool success, List<string> servers)
        {
            // A failed request changes nothing, so the form stays visible for another try.
            if (success)
            {
                this.gameObject.SetActive(false);
                serverSelectorView.AllowedServers = servers;
                serverSelectorView.gameObject.SetActive(true);
            }
        }

        public void OnExit()
        {
            passwordInput.value = string.Empty;
            loginInput.value = string.Empty;
            serverSelectorView.gameObject.SetActive(false);
            this.gameObject.SetActive(true);
        }
    }
}
