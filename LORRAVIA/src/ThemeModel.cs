#region __Using_Directives__

using System;
using System.Linq;
#endregion

namespace LORRAVIA
{
    /// <summary>
    /// Base model for a "Theme" that can be selected or changed by 
    /// users from program preferences. This is generally a visual theme
    /// that modifies some set of colour values and more for displaying 
    /// and interacting with a <seealso cref="LORRAVIA.LORRAVIA_Model"/>.
    /// </summary>
    public class ThemeModel : PropertyChangedRaiser
    {
        /// <summary>
        /// Starts empty, not null, so the Clone in CopySettings cannot fail on a theme built with
        /// the default constructor.
        /// </summary>
        private string _name;
        private Guid _guid;

        #region Public_Constructors_and_Destructors

        public ThemeModel()
        {
            _name = "";
            // Every new theme gets a fresh identity. fromXML overwrites it when loading a saved
            // theme.
            _guid = Guid.NewGuid();
            // New themes can be edited by default. Built-in themes must set this to false
            // explicitly.
            IsEditable = true;
        }

        #endregion

        #region Public_Methods

        /// <summary>
        /// Name and IsEditable are copied, GUID is not, so the copy keeps its own identity. Clone
        /// on a string returns the same instance, which is harmless because strings are immutable.
        /// </summary>
        public virtual void CopySettings(ThemeModel other)
        {
            Name = other.Name.Clone() as string;
            IsEditable = other.IsEditable;
        }

        #endregion

        #region Public_Properties

        public string Name
        {
            get { return _name; }
            set
            {
                // The change is raised even when the value is unchanged.
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// True if this theme allows modification, false if this theme is "built in"
        /// and can never be edited by the user.
        /// </summary>
        public bool IsEditable { get; set; }

        /// <summary>
        /// Theme's unique identifier. 
        /// </summary>
        public Guid GUID
        {
            get { return _guid; }
            set
            {
                _guid = value;
            }
        }

        #endregion

        #region XML
        public virtual void fromXML(XObjectElement xml_element)
        {
            // Assigns the field directly, so loading raises no PropertyChanged for Name. The
            // current value is used when the element is absent.
            _name = xml_element.Item<string>("name", _name);
            IsEditable = xml_element.Item<bool>("is_editable", IsEditable);
            // A missing "guid" leaves this empty string, which TryParse rejects.
            string guid = "";
            guid = xml_element.Item<string>("guid", guid);
            // TryParse writes Guid.Empty to the field when parsing fails, so a missing or bad guid
            // replaces the existing identity with Guid.Empty instead of keeping it.
            Guid.TryParse(guid, out _guid);
        }

        public virtual void toXML(XObjectElement xml_element, XDocumentWithMetadata xDoc)
        {
            xml_element.Item("name", Name);
            xml_element.Item("is_editable", IsEditable);
            // Written in the default "D" format, which TryParse in fromXML reads back.
            xml_element.Item("guid", GUID.ToString());
        }

        #endregion
    }
}
