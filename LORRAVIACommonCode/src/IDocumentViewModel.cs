/*
 * A pane document view model that exposes its project and a settable close callback receiving the
 * document.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace LORRAVIA.CommonCode
{
    public interface IDocumentViewModel : IPaneViewViewModel
    {
        IProject Project { get; }

        Action<IDocumentViewModel> CloseAction { get; set; }
    }
}
