/*
 * Holds the application settings. At construction it loads persisted values from the current
 * user's registry through Utils, and falls back to resource defaults for missing or empty values.
 * Each persisted setter writes to the registry first and then updates its field, so a later
 * Setting instance sees the change. Status, the auto-away marker, unread messages, the launch URL
 * and debug mode live only in memory and reset on every construction. The password is stored as
 * encrypted bytes and decrypted once, while loading.
 */
using System;
using System.Text;
using MSGAlert.Properties;
using System.Security.Cryptography;

using MSGAlert;


namespace MSGAlert
{
    /// <summary>
    /// This class manages the application settings
    /// </summary>
    public class Setting
    {
	    public const string STATE_ONLINE = "online";
	    public const string STATE_AWAY = "away";
	    public const string STATE_DND = "dnd";
	    public const string STATE_OFFLINE = "offline";

        /// <summary>
        /// Created in the constructor with the user store. LoadDefaults uses it to decrypt the
        /// password and setPassword uses it to encrypt.
        /// </summary>
        DataProtection dp;

        string username;
        string password;
        string resource;
        string host,notifyHost,notifyPort;
        bool autoLogin, autoAway, debugMode, playSound;
        /// <summary>
        /// Seconds a notification balloon stays up, with 0 meaning it is never shown, matching the
        /// choices the options dialog offers.
        /// </summary>
        int showBalloon;
        string currentStatus;
        bool awaySetByAutoAway;
        bool unreadMessages;
        string launchURL;

        Utils utils = new Utils();

        public Setting()
        {
            // dp must exist before LoadDefaults runs, because LoadDefaults uses it to decrypt the
            // stored password.
            dp = new DataProtection(DataProtection.Store.USE_USER_STORE);
            LoadDefaults();
        }

        /*
         * This method loads defaults from MSGAlert.Properties.Resource
         */  
        private void LoadDefaults()
        {
            username = "";
            // load from registry
            String value = utils.getKey("username");
            // An empty registry value counts as unset. Saving "" through a setter therefore makes
            // the next load use the default again, which for username is "".
            if ((value != null) && (value != ""))
            {
                username = value;
            }

            password = "";
            // Null when either the registry key or the securePassword value is missing, which
            // leaves password as "".
            byte[] passwordBytes = utils.getBinaryKey("securePassword");
            if (passwordBytes != null)
            {
                byte[] decryptedPassword;
                
                // Decrypts with no extra entropy, matching setPassword. Bytes go through UTF-8, as
                // setPassword wrote them.
                decryptedPassword = dp.Decrypt(passwordBytes, null);

                password = System.Text.Encoding.UTF8.GetString(decryptedPassword);
            }

            // Resource, host, notify host and notify port follow the same rule: start from the
            // resource default and replace it with any non-empty registry value.
            resource = Resources.DEFAULT_RESOURCE;
            // load from registry
            value = utils.getKey("resource");
            if ((value != null) && (value != ""))
            {
                resource = value;
            }

            host = Resources.DEFAULT_HOST;
            // load from registry
            value = utils.getKey("host");
            if ((value != null) && (value != ""))
            {
                host = value;
            }

            notifyHost = Resources.DEFAULT_NOTIFYHOST;
            // load from registry
            value = utils.getKey("notify-host");
            if ((value != null) && (value != ""))
            {
                notifyHost = value;
            }

            notifyPort = Resources.DEFAULT_NOTIFYPORT;
            // load from registry
            value = utils.getKey("notify-port");
            if ((value != null) && (value != ""))
            {
                notifyPort = value;
            }

            value = utils.getKey("autoLogin");
            // Only "0" and "1" are recognised, which is exactly what setAutoLogin writes. Anything
            // else, such as "true" or a missing value, falls back to the resource default, and
            // Convert.ToBoolean must be able to read that default as True or False.
            if ((value != null) && (value != "") && (value == "0"))
            {
                autoLogin = false;
            }
            else
            {
                if ((value != null) && (value != "") && (value == "1"))
                {
                    autoLogin = true;
                }
                else
                {
                    autoLogin = Convert.ToBoolean(Resources.DEFAULT_AUTOLOGIN);
                }
            }

            value = utils.getKey("autoAway");
            if ((value != null) && (value != "") && (value == "0"))
            {
                autoAway = false;
            }
            else
            {
                if ((value != null) && (value != "") && (value == "1"))
                {
                    autoAway = true;
                }
                else
                {
                    autoAway = Convert.ToBoolean(Resources.DEFAULT_AUTOAWAY);
                }
            }

            value = utils.getKey("playSound");
            if ((value != null) && (value != "") && (value == "0"))
            {
                playSound = false;
            }
            else
            {
                if ((value != null) && (value != "") && (value == "1"))
                {
                    playSound = true;
                }
                else
                {
                    playSound = Convert.ToBoolean(Resources.DEFAULT_PLAYSOUND);
                }
            }

            // The default is set first and is replaced only when the registry holds a whole
            // number, so "30" gives 30. A missing value arrives as null, TryParse rejects it and
            // the default stays. Any whole number is accepted, not only the ones the options
            // dialog lists.
            showBalloon = Convert.ToInt16(Resources.DEFAULT_SHOWBALLOON);
            value = utils.getKey("showBalloon");
            int testValue;
            if (int.TryParse(value, out testValue))
            {
                showBalloon = testValue;
            }

            // Session state always starts offline, with no auto-away marker and no unread
            // messages, regardless of how the last run ended.
            currentStatus = STATE_OFFLINE;
            awaySetByAutoAway = false;
            unreadMessages = false;
        }

        public String getUsername()
        {
            return username;
        }

        public void setUsername(String username)
        {
            // The registry is written first. If that write throws, the in-memory value keeps its
            // old content.
            utils.saveKey("username", username);
            this.username = username;
        }

        public String getPassword()
        {
            return password;
        }

        public void setPassword(String password)
        {
            // encrypt password and store it in registry using DPAPI
            byte[] encryptedPassword= dp.Encrypt(System.Text.Encoding.UTF8.GetBytes(password), null);

            utils.saveBinaryKey("securePassword", encryptedPassword);

            // The field holds plain text; only the registry copy is encrypted.
            this.password = password;
        }

        public String getResource()
        {
            return resource;
        }

        public void setResource(String resource)
        {
            utils.saveKey("resource", resource);
            this.resource = resource;
        }

        public String getHost()
        {
            return host;
        }

        public void setHost(String host)
        {
            utils.saveKey("host", host);
            this.host = host;
        }

        public String getNotifyHost()
        {
            return notifyHost;
        }

        public void setNotifyHost(String notifyHost)
        {
            utils.saveKey("notify-host", notifyHost);
            this.notifyHost = notifyHost;
        }

        public String getNotifyPort()
        {
            return notifyPort;
        }

        public void setNotifyPort(String notifyPort)
        {
            utils.saveKey("notify-port", notifyPort);
            this.notifyPort = notifyPort;
        }

        public bool getAutoLogin()
        {
            return autoLogin;
        }

        public void setAutoLogin(bool autoLogin)
        {
            // Written as "1" or "0", the only two strings LoadDefaults maps to true and false.
            if (autoLogin)
            {
                utils.saveKey("autoLogin", "1");
            }
            else
            {
                utils.saveKey("autoLogin", "0");
            }
            this.autoLogin = autoLogin;
        }

        public bool getAutoAway()
        {
            return autoAway;
        }

        public void setAutoAway(bool autoAway)
        {
            if (autoAway)
            {
                utils.saveKey("autoAway", "1");
            }
            else
            {
                utils.saveKey("autoAway", "0");
            }
            this.autoAway = autoAway;
        }

        public string getCurrentStatus()
        {
            return currentStatus;
        }

        public void setCurrentStatus(string status)
        {
            // Exact, case-sensitive comparison with the four state constants. Anything else,
            // including null or "Online", is stored as STATE_ONLINE.
            if ((status == STATE_AWAY) || (status == STATE_DND) || (status == STATE_OFFLINE) || (status == STATE_ONLINE))
            {
                currentStatus = status;
            }
            else
            {
                currentStatus = STATE_ONLINE;
            }

        }

        public bool getAwaySetByAutoAway()
        {
            return awaySetByAutoAway;
        }

        public void setAwaySetByAutoAway(bool setBy)
        {
            awaySetByAutoAway = setBy;
        }

        public bool getUnreadMessages()
        {
            return unreadMessages;
        }

        public void setUnreadMessages(bool unread)
        {
            unreadMessages = unread;
        }

        public string getLaunchURL()
        {
            return launchURL;
        }

        public void setLaunchURL(string url)
        {
            // launchURL starts null, because LoadDefaults does not set it, and it is never
            // persisted.
            launchURL = url;
        }

        public bool getDebugMode()
        {
            return debugMode;
        }

        public void setDebugMode(bool mode)
        {
            // LoadDefaults does not set debugMode, so it is false on every new instance until this
            // is called.
            debugMode = mode;
        }

        public bool getPlaySound()
        {
            return playSound;
        }

        public void setPlaySound(bool play)
        {
            if (play)
            {
                utils.saveKey("playSound", "1");
            }
            else
            {
                utils.saveKey("playSound", "0");
            }
            playSound = play;
        }

        public int getShowBalloon()
        {
            return showBalloon;
        }

        public void setShowBalloon(int showB)
        {
            // Saved as decimal text, which LoadDefaults reads back with int.TryParse.
            utils.saveKey("showBalloon", showB.ToString());
            showBalloon = showB;
        }

    }
}
