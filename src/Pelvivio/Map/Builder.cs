/*
 * Turns a map Asset into a scene hierarchy. BuildMap builds the Walls and Floor layers under a
 * root named after the asset. Each tile becomes an instance of a Resources prefab named from its
 * tileset, turned about Y according to its flip flags and placed at (X, 0, Y). A prefab that fails
 * to load is replaced by a labelled magenta placeholder. BuildMap also builds a NavLayer from the
 * Walkable layer and logs one tile index from it, without keeping the layer.
 */
using UnityEngine;

namespace Pelvivio.Map
{
    public class Builder
    {
        /// <summary>
        /// Created on first use and then shared by every placeholder quad.
        /// </summary>
        static Material MissingObjectMaterial;

        /// <summary>
        /// Builds a text label reading "Missing: " plus the name, at a tenth of normal scale, with
        /// a magenta quad as a child so the spot stands out in the scene.
        /// </summary>
        static GameObject BuildMissingObject(string name)
        {
            GameObject go = new GameObject("PelvivioBuilder - missing object");
            TextMesh tm = go.AddComponent<TextMesh>();
            var font = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
            tm.font = font;
            tm.GetComponent<Renderer>().sharedMaterial = font.material;
            tm.text = "Missing: " + name;
            go.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

            GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            quad.transform.parent = go.transform;
            if (MissingObjectMaterial == null)
            {
                // "Transparent/Diffuse" is Alpha Tested Diffuse
                MissingObjectMaterial = new Material(Shader.Find("Transparent/Diffuse"));
                MissingObjectMaterial.color = Color.magenta;
            }
            quad.GetComponent<Renderer>().material = MissingObjectMaterial;

            return go;
        }

        static GameObject BuildLayer(Asset map, Asset.TileMapLayer layer, string prefab_path = "tiles/")
        {
            GameObject layer_go = new GameObject(layer.Name);
            for (int index = 0; index < layer.TileCount; index++)
            {
                // Build a tile
                Asset.Tile tile = layer[index];
                // The name is "<tileset>_<local id>": gid 37 in a tileset named walls that starts
                // at 33 gives "walls_4".
                string prefab_name = map.GetTileIdFromGlobalId(tile.GlobalTileId);

                // Load prefab from Resources
                Object resource_prefab = Resources.Load(prefab_path + prefab_name); // no file extension on load

                // A failed load gives a placeholder named with a "Missing_" prefix instead of an
                // instantiated prefab.
                GameObject tile_go = (resource_prefab == null) ? BuildMissingObject(prefab_name) : (GameObject)Object.Instantiate(resource_prefab);

                tile_go.name = (resource_prefab == null) ? "Missing_" + prefab_name : prefab_name;
                tile_go.transform.parent = layer_go.transform;

                // Flip
                float rot_y = 180;
                // Only three flag pairs map to a turn; no flags keeps the default of 180.
                // Horizontal plus vertical gives 0. Any other mix logs an error and keeps 180. All
                // three flags set matches the first test and gives 90.
                if (tile.FlippedVertically && tile.FlippedDiagonally)
                {
                    rot_y = 90;
                }
                else if (tile.FlippedHorizontally && tile.FlippedVertically)
                {
                    rot_y = 0;
                }
                else if (tile.FlippedHorizontally && tile.FlippedDiagonally)
                {
                    rot_y = 270;
                }
                else if (tile.FlippedHorizontally || tile.FlippedDiagonally || tile.FlippedVertically)
                {
                    Debug.LogError("Unexpected tile rotation!");
                }
                // Multiplying on the left applies the Y turn in the parent's space, on top of the
                // prefab's own rotation.
                tile_go.transform.localRotation = Quaternion.Euler(0, rot_y, 0) * tile_go.transform.localRotation; // add to existing rotation

                // Position
                tile_go.transform.position = new Vector3(tile.X, 0, tile.Y); // y is height
            }
            return layer_go;
        }

        public static GameObject BuildMap(Asset map_asset)
        {
            // Root object for this map
            GameObject root = new GameObject(map_asset.name);

            // Get layers
            GameObject walls_layer = BuildLayer(map_asset, map_asset.GetLayer("Walls"), "tiles/");
            GameObject floor_layer = BuildLayer(map_asset, map_asset.GetLayer("Floor"), "tiles/");

            walls_layer.transform.parent = root.transform;
            floor_layer.transform.parent = root.transform;

            var nav_layer = new Map.NavLayer(map_asset.GetLayer("Walkable"));
            // Returns -1 when no tile sits at (20, 20). The nav layer is dropped when BuildMap
            // returns.
            int index = nav_layer.FindTileIndexFromMapPosition(20, 20);
            Debug.Log(index);

            return root;
        }
    }

}
