/*
 * Immutable text style record; font settings default to Arial at size 20, neither bold nor italic.
 */
using StereonetRender.BaseRender;
using System;
using System.Drawing;

namespace StereonetRender.SKRender.SKEntities
{
    public record TextFormat(eTextAlignment TextAlignment, Color TextColor, String FontName = "Arial", float FontSize = 20, Boolean Bold = false, Boolean Italic = false);
}
