using UnityEngine;
using System.IO;
using System.Collections;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System;
using System.Xml.Serialization;     // tmx uses xml serialization

namespace Pelvivio.Map
{
    /// <summary>
    /// Map data parsed from TMX XML and saved as a Unity asset; tiles are kept per layer, tilesets
    /// by their first gid.
    /// </summary>
    [Serializable]
    public class Asset : ScriptableObject
    {
        [SerializeField]
        private int m_Width;
        [SerializeField]
        private int m_Height;

        [SerializeField]
        private TileMapLayer[] m_TileMapLayers;
        [SerializeField]
        private TileSet[] m_TileSets;


        public int Width { get { return m_Width; } }
        public int Height { get { return m_Height; } }


        /// <summary>
        /// Names are returned in TMX layer order.
        /// </summary>
        public string[] GetLayerNames()
        {
            string[] layer_names = new string[m_TileMapLayers.Length];
            for (int index = 0; index < m_TileMapLayers.Length; index++)
            {
                layer_names[index] = m_TileMapLayers[index].Name;
            }

            return layer_names;
        }

        /// <summary>
        /// Name match is exact and case-sensitive; returns null when no layer matches.
        /// </summary>
        public TileMapLayer GetLayer(string name)
        {
            foreach (var layer in m_TileMapLayers)
            {
                if (layer.Name.Equals(name))
                {
                    return layer;
                }
            }

            return null;
        }

        // Attempts to match the gid to a tileset.
        // Each tileset has a gid, that is the gid of the first tile, so we know the gid's of the following n tiles.
        // We work backwards, and the first tile gid less than the gid we are searching for is the tileset we want.
        // The we use the local tile id (global tile id minus the tileset's gid) and get the name, which is the prefab name
        public string GetTileIdFromGlobalId(int global_tile_id)
        {
            // Relies on tilesets sorted by increasing first gid, as Deserialize asserts. E.g.
            // first gids 1 and 65: gid 70 belongs to the second set, local id 5.
            for (int index = (m_TileSets.Length - 1); index >= 0; index--)
            {
                if (global_tile_id >= m_TileSets[index].FirstGlobalTileId)
                {
                    return m_TileSets[index].GetLocalName(global_tile_id);
                }
            }
            // Reached for gids below the first tileset's first gid, such as 0.
            Debug.LogError(string.Format("Missing tile id {0}", global_tile_id));
            return null;
        }

        // -------------------------------------------------------------------------------------

        public void Deserialize(string tmx_xml)
        {
            // The whole XML is parsed in one pass; a malformed map throws here.
            XmlSerializer sz = new XmlSerializer(typeof(TMX.Map));
            TMX.Map map = (TMX.Map)sz.Deserialize(new StringReader(tmx_xml));

            m_Width = map.Width;
            m_Height = map.Height;

            // convert the TMX tilesets into our serializable tilesets
            int lastGID = 0;
            m_TileSets = new TileSet[map.TileSets.Length];
            for (int index = 0; index < map.TileSets.Length; index++)
            {
                // assumes the tilesets are in the TMX in increasing order of GID
                Debug.Assert(map.TileSets[index].FirstGID > lastGID, "assertion failed");

                m_TileSets[index] = new TileSet(map.TileSets[index].Name, map.TileSets[index].FirstGID);
                lastGID = map.TileSets[index].FirstGID;
            }

            // convert the layers to our serializable layers
            m_TileMapLayers = new TileMapLayer[map.Layers.Length];
            for (int index = 0; index < map.Layers.Length; index++)
            {
                // Every layer is decoded with the map's own width and height.
                m_TileMapLayers[index] = new TileMapLayer(map.Layers[index], m_Width, m_Height);
            }
        }

        // -------------------------------------------------------------------------------------

        // No builder methods here since this is reusable (only created at build time)
        // eg can't create an instance of a map from asset

        // -------------------------------------------------------------------------------------

        // Layer
        // - has a name
        // - contains a list of tiles
        [Serializable]
        public class TileMapLayer
        {
            [SerializeField]
            private string m_Name;

            [SerializeField]
            private Tile[] m_Tiles;

            /// <summary>
            /// Reads base64 zlib layer data as one 32-bit gid per cell, row by row, keeping only
            /// non-empty cells.
            /// </summary>
            public TileMapLayer(TMX.Layer tmx_layer, int map_width, int map_height)
            {
                m_Name = tmx_layer.Name;

                byte[] data = DecompressMapData(tmx_layer.Data);

                // Tile indices are therefore positions in this list, not cell positions, and
                // differ between layers.
                ArrayList tiles = new ArrayList();

                // convert tmx byte array into tile array
                const int BYTES_PER_TILE = 4;
                byte[] le = new byte[BYTES_PER_TILE];
                int src = 0;
                // The data must hold at least width*height*4 bytes, or indexing past the end
                // throws.
                for (int y = 0; y < map_height; y++)
                {
                    for (int x = 0; x < map_width; x++)
                    {
                        // get uint value from byte[]
                        uint gid;
                        // The byte order is fixed; reversing on big-endian machines gives the same
                        // gid on any platform.
                        if (!BitConverter.IsLittleEndian)
                        {
                            // TMX data is little endian, swap the bytes on big endian machines
                            le[3] = data[src + 0];
                            le[2] = data[src + 1];
                            le[1] = data[src + 2];
                            le[0] = data[src + 3];
                            gid = BitConverter.ToUInt32(le, 0);
                        }
                        else
                        {
                            gid = BitConverter.ToUInt32(data, src);
                        }
                        src += BYTES_PER_TILE;

                        // 0 means no tile
                        if (gid != 0)
                        {
                            // NOTE - map_width - x - 1 because the TMX data is in the wrong order for x coord
                            var tile = new Tile(map_width - x - 1, y, gid);
                            tiles.Add(tile);
                        }
                    }
                }
                // An all-empty layer gives zero tiles.
                m_Tiles = (Tile[])tiles.ToArray(typeof(Tile));
            }

            // Properties
            public string Name { get { return m_Name; } }
            public int TileCount { get { return m_Tiles.Length; } }
            public Tile this[int index]
            {
                get { return m_Tiles[index]; }
            }


            // Map tile data is stored as compressed base64.
            // Each tile is stored as a 32-bit gid (we strip the flip bits later)
            // scales with map size
            private byte[] DecompressMapData(string map_data)
            {
                // Throws on invalid base64; the stream must be zlib format, as InflaterInputStream
                // reads it.
                byte[] base64 = Convert.FromBase64String(map_data);
                byte[] decompressed_map_data = null;
                using (MemoryStream ms = new MemoryStream(base64))
                {
                    using (MemoryStream output = new MemoryStream())
                    {
                        using (InflaterInputStream decompressor = new InflaterInputStream(ms))
                        {
                            const int CHUNK_SIZE = 256;
                            byte[] chunk = new byte[CHUNK_SIZE];
                            int count;

                            // Read returns 0 only at end of stream, so every decompressed byte is
                            // copied.
                            while ((count = decompressor.Read(chunk, 0, chunk.Length)) != 0)
                            {
                                output.Write(chunk, 0, count);
                            }
                        }
                        decompressed_map_data = output.ToArray();
                    }
                }
                return decompressed_map_data;
            }
        }

        // Tile
        // - valid if we have a texture for that id (from the tileset)
        [Serializable]
        public class Tile
        {
            // const for mappings from GID to actual GID
            // see: http://www.mapeditor.org/help/reference/tmx-map-format.html#layer
            private const uint FLIPPED_HORIZONTALLY_FLAG = 0x80000000;
            private const uint FLIPPED_VERTICALLY_FLAG = 0x40000000;
            private const uint FLIPPED_DIAGONALLY_FLAG = 0x20000000;

            [SerializeField]
            private int m_X;
            [SerializeField]
            private int m_Y;
            [SerializeField]
            private int m_GlobalTileId;
            [SerializeField]
            private bool m_FlippedHorizontally;
            [SerializeField]
            private bool m_FlippedVertically;
            [SerializeField]
            private bool m_FlippedDiagonally;


            public Tile(int x, int y, uint gid)
            {
                m_X = x;
                m_Y = y;

                // Convert gid into our clean format by looking for hidden flip values
                m_FlippedHorizontally = ((gid & FLIPPED_HORIZONTALLY_FLAG) != 0);
                m_FlippedVertically = ((gid & FLIPPED_VERTICALLY_FLAG) != 0);
                m_FlippedDiagonally = ((gid & FLIPPED_DIAGONALLY_FLAG) != 0);
                // With the three high bits cleared the value fits in an int.
                gid &= ~(FLIPPED_HORIZONTALLY_FLAG | FLIPPED_VERTICALLY_FLAG | FLIPPED_DIAGONALLY_FLAG);

                m_GlobalTileId = (int)gid;
            }

            // Properties
            public int X { get { return m_X; } }
            public int Y { get { return m_Y; } }
            public int GlobalTileId { get { return m_GlobalTileId; } }
            public bool FlippedHorizontally { get { return m_FlippedHorizontally; } }
            public bool FlippedVertically { get { return m_FlippedVertically; } }
            public bool FlippedDiagonally { get { return m_FlippedDiagonally; } }
        }

        // ---------------------------------------------------------------------------------

        // TileSet
        [Serializable]
        public class TileSet
        {
            [SerializeField]
            private int m_FirstGlobalTileId;

            [SerializeField]
            private string m_Name;

            public TileSet(string name, int first_global_tile_id)
            {
                m_Name = name;
                m_FirstGlobalTileId = first_global_tile_id;
            }

            internal int FirstGlobalTileId { get { return m_FirstGlobalTileId; } }

            /// <summary>
            /// E.g. tileset "walls" with first gid 33 turns gid 35 into "walls_2".
            /// </summary>
            public string GetLocalName(int global_tile_id)
            {
                if (global_tile_id >= m_FirstGlobalTileId)
                {
                    int local_tile_id = global_tile_id - m_FirstGlobalTileId;
                    return string.Format("{0}_{1}", m_Name, local_tile_id);
                }
                Debug.LogError(string.Format("Unable to get local name for global tile id {0}", global_tile_id));
                return null;
            }
        }
    }
}
