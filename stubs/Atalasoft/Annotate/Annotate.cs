// Stand-in for Atalasoft.Annotate (Atalasoft DotImage annotations). The program only converts legacy
// annotation data with it; that format can't be read here, so AnnotationController.Load throws
// NotSupportedException and the callers keep their input.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Atalasoft.Annotate
{
    public enum AnnotationDataFormat
    {
        Xml,
        Xmp
    }

    public class AnnotationBrush
    {
        public Color Color { get; set; }

        public AnnotationBrush(Color color)
        {
            Color = color;
        }
    }
}

namespace Atalasoft.Annotate.UI
{
    public abstract class AnnotationUI
    {
    }

    public class RectangleAnnotation : AnnotationUI
    {
        public AnnotationBrush Fill { get; set; }
        public SizeF Size { get; set; }
        public PointF Location { get; set; }
    }

    public class LayerAnnotation : AnnotationUI
    {
        public List<AnnotationUI> Items { get; } = new List<AnnotationUI>();
    }

    public class AnnotationController
    {
        public List<LayerAnnotation> Layers { get; } = new List<LayerAnnotation>();

        public void Load(Stream stream)
        {
            Load(stream, AnnotationDataFormat.Xml);
        }

        public void Load(Stream stream, AnnotationDataFormat format)
        {
            throw new NotSupportedException("Legacy annotation data can't be read here");
        }

        public void Save(Stream stream, AnnotationDataFormat format)
        {
            throw new NotSupportedException("Legacy annotation data can't be written here");
        }
    }
}
