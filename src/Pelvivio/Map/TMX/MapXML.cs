using System.Xml.Serialization;

namespace Pelvivio.Map.TMX
{
    /// <summary>
    /// XmlSerializer mapping for the TMX map root; only the listed elements and attributes are
    /// read.
    /// </summary>
    [XmlRootAttribute("map")]
    public class Map
    {
        [XmlElementAttribute(typeof(Layer), ElementName = "layer")]
        public Layer[] Layers;

        [XmlElementAttribute(typeof(ObjectGroup), ElementName = "objectgroup")]
        public ObjectGroup[] ObjectGroups;

        [XmlElementAttribute(typeof(TileSet), ElementName = "tileset")]
        public TileSet[] TileSets;


        [XmlAttributeAttribute(AttributeName = "width")]
        public int Width;
        [XmlAttributeAttribute(AttributeName = "height")]
        public int Height;

        [XmlAttributeAttribute(AttributeName = "tilewidth")]
        public int TileWidth;
        [XmlAttributeAttribute(AttributeName = "tileheight")]
        public int TileHeight;
    }

    // ---------------------------------------------------------------------------------

    // TileSet
    // - has 1 set of textures
    // - contains a list of tiles
    // - then we have map layers which refer to the tileset with GID
    public class TileSet
    {
        [XmlAttributeAttribute(AttributeName = "firstgid")]
        public int FirstGID;

        [XmlAttributeAttribute(AttributeName = "name")]
        public string Name;
    }

    // ---------------------------------------------------------------------------------

    // - Object layers have a list of objects in them - each object has an id, x,y coords, and properties we can add (as as a child node, in a Property collection)
    // - currently we put our AI down as objects, and do collisions separately
    public class ObjectGroup
    {
        [XmlElementAttribute(typeof(Object), ElementName = "object")]
        public Object[] Objects;

        [XmlAttributeAttribute(AttributeName = "name")]
        public string Name;
    }
}
