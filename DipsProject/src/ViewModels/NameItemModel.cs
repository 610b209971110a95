/*
 * Wraps a ProtoWithName in an observable object, so a view can show and edit the name and be told
 * when it changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels
{
    public class NameItemModel<T> : ObservableObject, IHaveName
    {
        public readonly ProtoWithName<T> ProtoWithName;

        public object Item { get { return ProtoWithName; } }

        public NameItemModel(ProtoWithName<T> item)
        {
            ProtoWithName = item;
        }

        public string Name
        {
            get { return ProtoWithName.Name; }
            set
            {
                // SetProperty compares the stored name with value, and only when they differ does
                // it write through the callback to the proto and raise PropertyChanged for Name.
                SetProperty(ProtoWithName.Name, value, ProtoWithName, (m, v) => m.Name = v);
            }
        }
    }
}
