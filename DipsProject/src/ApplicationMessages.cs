using System.Windows;

namespace DipsProject
{
    // Notification that the project's units have changed
    public class UnitsChangedMessage
    {
        // The unit provider that we would like to use to switch 
        // the units of the currently loaded project
        public IProvideDipsUnits pdu { get; }
        /// <summary>
        /// The message keeps only the reference it is given and does no conversion itself, so a
        /// null provider reaches the receivers unchanged.
        /// </summary>
        public UnitsChangedMessage(IProvideDipsUnits pdu)
        {
            this.pdu = pdu;
        }
    }

    // Request to create a new process
    public class OpenNewProcessMessage
    {
        public readonly bool CreateNewProcess;
        public readonly string FileName;

        /// <summary>
        /// When createNewProcess is false, the file name is carried anyway, and the receiver
        /// decides what to do with it.
        /// </summary>
        public OpenNewProcessMessage(bool createNewProcess, string filename)
        {
            CreateNewProcess = createNewProcess;
            FileName = filename;
        }
    }

    // Request to create a new file
    public class NewFileMessage
    {
        /// <summary>
        /// These messages carry no data, since the type alone is the request. A receiver registered
        /// for the type sees every send.
        /// </summary>
        public NewFileMessage()
        {}
    }

    // Open an existing .dips file
    public class OpenFileMessage
    {
        public string FileName { get; }
        /// <summary>
        /// The path is stored as given. It is neither checked nor normalized here, so an empty or
        /// missing path is only rejected, if at all, by the receiver.
        /// </summary>
        public OpenFileMessage(string filename) 
        {
            FileName = filename;
        }
    }

    // Save .dips file
    public class SaveFileMessage
    {
        public string fileName { get; }
        public SaveFileMessage(string filename)
        {
            this.fileName = filename;
        }
    }

    // Request to close the program
    public class ExitProgramMessage
    {
        public ExitProgramMessage()
        {}
    }

    // Request to show the keyboard options
    public class KeyboardShortcutsMessage
    {
        public KeyboardShortcutsMessage()
        {}
    }

    /// <summary>
    /// Message to request launching help page
    /// Message should contain a string equal to the ID of the help page like "project_setup"
    /// </summary>
    public class LaunchHelpPageMessage
    {
        public readonly string Name;

        /// <summary>
        /// The name is a help page ID such as "project_setup", not a title or a path.
        /// </summary>
        public LaunchHelpPageMessage(string name)
        {
            this.Name = name;
        }
    }

    // Requests of a script to hide or show the program's window
    public class HideProgramMessage
    {
    }

    public class ShowProgramMessage
    {
    }

    // Request of a script to close the program without asking to save the project
    public class ForceExitProgramMessage
    {
    }

}
