/*
 * XML serialization shapes for TMX map data: objects with attributes, optional property lists and
 * one polymorphic shape, plus layers whose tile data stays raw text. The alias makes Object mean
 * the TMX class here rather than System.Object.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.GZip;
using Object = Pelvivio.Map.TMX.Object;

namespace Pelvivio.Map.TMX {
  public class Object {
    [XmlAttribute( AttributeName = "type" )]
    public string Type;

    [XmlAttribute( AttributeName = "name" )]
    public string Name;

    [XmlAttribute( AttributeName = "id" )]
    public int ID;

    [XmlAttribute( AttributeName = "gid" )]
    public int GID;

    [XmlAttribute( AttributeName = "x" )]
    public float X;

    [XmlAttribute( AttributeName = "y" )]
    public float Y;

    [XmlAttribute( AttributeName = "width" )]
    public float Width;

    [XmlAttribute( AttributeName = "height" )]
    public float Height;

    [XmlAttribute( AttributeName = "rotation" )]
    public float Rotation;


    [XmlArray( "properties" ),
     XmlArrayItem( typeof( Property ), ElementName = "property" )]
    public Property[] Properties;

    /// <summary>
    /// XmlSerializer picks the Shape subclass from the element name. With no shape element, Shape
    /// stays null.
    /// </summary>
    [XmlElement( typeof( Polygon ), ElementName = "polygon" ),
     XmlElement( typeof( Ellipse ), ElementName = "ellipse" ),
     XmlElement( typeof( Polyline ), ElementName = "polyline" )]
    public Shape Shape;
  }

  public class Shape { }

  public class Polygon : Shape {
    /// <summary>
    /// Point lists are kept unparsed, as the attribute text.
    /// </summary>
    [XmlAttribute( AttributeName = "points" )]
    public string PointsRaw;
  }

  public class Polyline : Shape {
    [XmlAttribute( AttributeName = "points" )]
    public string PointsRaw;
  }

  public class Ellipse : Shape { }

  public class Property {
    [XmlAttribute( AttributeName = "name" )]
    public string Name;

    [XmlAttribute( AttributeName = "value" )]
    public string Value;
  }

  public class Layer {
    [XmlAttribute( AttributeName = "name" )]
    public string Name;

    /// <summary>
    /// Layer data is read as a plain string, and any decoding is left to the consumer.
    /// </summary>
    [XmlElement( DataType = "string", ElementName = "data" )]
    public string Data;
  }
}
