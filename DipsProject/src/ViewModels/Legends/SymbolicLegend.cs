/*
 * Declares an empty class that holds no state and has a constructor that does nothing.
 */
using DipsComputeFlow.Data;
using DipsProject.ViewModels.EntityViewModels;
using DipsStereonet;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.Legends;

public class SymbolicLegend
{
    public SymbolicLegend()
    {
    }

}
