/*
 * Holds a keyed collection of UI command models and exposes them as dynamic members, so a dynamic
 * caller or binding reaches a command by its key name. When the messenger reports a change of
 * active operation or active document view, every stored relay command is asked to re-evaluate
 * CanExecute. AddCommandToLookup adds to any given dictionary, including Commands, and refuses
 * duplicate keys instead of throwing.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Windows.Input;

namespace LORRAVIA.CommonCode
{
	public class CommandManager : DynamicObject, IRegisterMessages
    {
        #region CONSTRUCTOR

        public CommandManager(IMessenger messenger)
        {
            this.messenger = messenger;
            RegisterMessages(messenger);
            Commands = new Dictionary<string, IUICommandModel>();
        }

		#endregion

		public void RegisterMessages(IMessenger m) {
			// With a null messenger nothing is registered, so the manager never refreshes its
			// commands on its own.
			m?.Register<ActiveOperationChangedMessage>(this, (r, a) => ReceiveActiveOperationChanged(a));
			m?.Register<ActiveDocumentViewChangedMessage>(this, (r, b) => ReceiveActiveDocumentViewChanged(b));
		}

		private void ReceiveActiveOperationChanged(ActiveOperationChangedMessage m) {
			CheckCommandsCanExecute();
		}
		private void ReceiveActiveDocumentViewChanged(ActiveDocumentViewChangedMessage m) {
			CheckCommandsCanExecute();
		}

		#region PUBLIC_FUNCTIONS

		public void CheckCommandsCanExecute() {
			if (Commands != null) {
				foreach (IUICommandModel command in Commands.Values) {
					// Null entries and models without a relayCommand are skipped.
					command?.relayCommand?.NotifyCanExecuteChanged();
				}
			}
		}
		#endregion

		#region STATIC_FUNCTIONS
		public static bool AddCommandToLookup(string key, IUICommandModel command, Dictionary<string, IUICommandModel> Commands)
        {
            if (Commands == null) throw new ArgumentNullException("Commands");
            if (command == null) throw new ArgumentNullException("command");

            // An existing key leaves the dictionary unchanged, e.g. adding "Save" twice keeps the
            // first command and returns false.
            if (Commands.ContainsKey(key))
            {
                return false;
            }
            Commands.Add(key, command);
            return true;
        }
        #endregion

        #region PUBLIC_PROPERTIES

        public IMessenger messenger { get; set; }
        public Dictionary<string, IUICommandModel> Commands { get; }

        #endregion

        #region OVERRIDES

        public object GetPropertyValue(string propertyName)
        {
            IUICommandModel command;
            if(Commands.TryGetValue(propertyName, out command))
            {
                return command;
            }
            return null;
        }

        /// <summary>
        /// A missing key yields null and false, which makes the dynamic runtime raise its
        /// member-not-found error.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
             result = GetPropertyValue(binder.Name);
             return result != null;
	    }

        /// <summary>
        /// Calling a key as a method returns the command model itself; the arguments are ignored.
        /// </summary>
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = GetPropertyValue(binder.Name);
            return result != null;
        }

        #endregion
    }
}
