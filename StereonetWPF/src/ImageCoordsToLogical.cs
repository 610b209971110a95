/*
 * Converts pixel positions in an image into stereonet logical coordinates; the reverse direction
 * throws NotSupportedException.
 */
using DipsStereonet;
using StereonetRender.BaseRender;
using System;
using System.Drawing;

namespace StereonetWPF;

public class ImageCoordsToLogical : ICoordinateFrame<PointF, Vector2D>
{
    private float width, height;
    private float ratioOfSterioNetToTotalImageSize;
    public ImageCoordsToLogical(float width, float height, float ratioOfSterioNetToTotalImageSize)
    {

        this.width = width;
        this.height = height;
        this.ratioOfSterioNetToTotalImageSize = ratioOfSterioNetToTotalImageSize;
    }

    public Vector2D T1ToT2(PointF value)
    {
        var ratioX = value.X / width * 2;
        var ratioY = value.Y / height * 2 * -1;

        // X maps 0..width to -1..1 and Y is flipped so the top edge is +1, then both are divided
        // by the ratio; e.g. width 200, height 100, ratio 0.5 and point (150, 25) give (1, 1).
        return new Vector2D((ratioX - 1) / ratioOfSterioNetToTotalImageSize, (ratioY + 1) / ratioOfSterioNetToTotalImageSize);
    }

    public PointF T2ToT1(Vector2D value)
    {
        throw new NotSupportedException();
    }
}
