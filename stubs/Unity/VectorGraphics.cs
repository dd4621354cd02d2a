// Stand-in of Unity.VectorGraphics: ImportSVG reads the SVG XML; TessellateScene gives one Geometry per
// shape in document order, Color its fill (Fill set) or, for an unfilled shape, its stroke (Fill null);
// FillMesh writes the geometries' colours into the mesh (no caller needs triangles).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Unity.VectorGraphics
{
    public interface IFill { }
    public class SolidFill : IFill { public Color Color; }

    public class Shape { public IFill Fill; public Color StrokeColor; public string Element; }

    public class SceneNode
    {
        public List<SceneNode> Children = new List<SceneNode>();
        public List<Shape> Shapes = new List<Shape>();
    }

    public class Scene { public SceneNode Root; }

    public static class SVGParser
    {
        public struct SceneInfo
        {
            public Scene Scene;
        }

        public static SceneInfo ImportSVG(TextReader textReader)
        {
            XDocument doc = XDocument.Load(textReader);
            var root = new SceneNode();
            Read(doc.Root, root, null, null);
            return new SceneInfo { Scene = new Scene { Root = root } };
        }

        static readonly string[] shapes = { "rect", "circle", "ellipse", "path", "polygon", "polyline", "line" };

        static void Read(XElement e, SceneNode node, string fill, string stroke)
        {
            fill = Attr(e, "fill") ?? fill;
            stroke = Attr(e, "stroke") ?? stroke;
            if (shapes.Contains(e.Name.LocalName))
            {
                string f = fill ?? "#000000";
                node.Shapes.Add(new Shape
                {
                    Element = e.Name.LocalName,
                    Fill = f == "none" ? null : new SolidFill { Color = ParseColor(f) },
                    StrokeColor = stroke == null || stroke == "none" ? Color.clear : ParseColor(stroke),
                });
                return;
            }
            foreach (var child in e.Elements())
            {
                var n = new SceneNode();
                node.Children.Add(n);
                Read(child, n, fill, stroke);
            }
        }

        static string Attr(XElement e, string name)
        {
            string style = e.Attribute("style")?.Value;
            if (style != null)
                foreach (var part in style.Split(';'))
                {
                    var kv = part.Split(':');
                    if (kv.Length == 2 && kv[0].Trim() == name) return kv[1].Trim();
                }
            return e.Attribute(name)?.Value;
        }

        static Color ParseColor(string s)
        {
            s = s.Trim();
            if (s == "black") return Color.black;
            if (s == "white") return Color.white;
            if (s.StartsWith("#") && s.Length == 4) s = "#" + s[1] + s[1] + s[2] + s[2] + s[3] + s[3];
            if (s.StartsWith("#") && s.Length == 7)
                return new Color32(Convert.ToByte(s.Substring(1, 2), 16), Convert.ToByte(s.Substring(3, 2), 16), Convert.ToByte(s.Substring(5, 2), 16), 255);
            return Color.black;
        }
    }

    public static class VectorUtils
    {
        public struct TessellationOptions
        {
            public float StepDistance, SamplingStepSize;
        }

        public class Geometry
        {
            public Color Color;
            public IFill Fill;
        }

        /// <summary>
        /// Unlike Unity, where options control how curves are sampled into triangles, this stub
        /// ignores options and tessellates nothing.
        /// </summary>
        public static List<Geometry> TessellateScene(Scene scene, TessellationOptions options)
        {
            var list = new List<Geometry>();
            Walk(scene.Root, list);
            return list;
        }

        static void Walk(SceneNode node, List<Geometry> list)
        {
            foreach (var s in node.Shapes)
                list.Add(new Geometry { Fill = s.Fill, Color = s.Fill is SolidFill f ? f.Color : s.StrokeColor });
            foreach (var c in node.Children) Walk(c, list);
        }

        /// <summary>
        /// Unity's FillMesh also sets vertices and triangles, scaled by svgPixelsPerUnit and
        /// optionally flipped. This stub ignores both arguments.
        /// </summary>
        public static void FillMesh(Mesh mesh, List<Geometry> geoms, float svgPixelsPerUnit, bool flipYAxis = false)
        {
            mesh.Clear();
            mesh.colors = geoms.Select(g => g.Color).ToArray();
        }
    }
}
