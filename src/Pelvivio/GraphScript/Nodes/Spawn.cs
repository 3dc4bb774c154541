/*
 * Loads one or more prefabs from Resources, instantiates copies of them, stores the copies in the
 * first variable wired to out_spawned, then fires the spawned output. With no variables on
 * in_resources, the node's own Resource data is the full prefab path. Otherwise each in_resources
 * variable names a prefab inside the folder held in that data. One loaded prefab stores a single
 * GameObject; several store an object[] of them.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelvivio.GraphScript.Nodes
{
    internal class Spawn : Node
    {
        /// <summary>
        /// Index into the per-node data array that GetNodeDataValues returns; Resource is slot 0.
        /// </summary>
        enum Fields {Resource};

		// output node lists
		private Receiver[] m_Output_spawned;

		// variable lists
		private Variable[] m_Variables_in_resources;
		private Variable[] m_Variables_out_spawned;

        public Spawn() : base()
        {
        }

		internal void Input_spawn(GraphInstance.Context graph_context)
		{
            Debug.Assert(m_Variables_out_spawned.Length > 0,
                "Spawn node must have a variable connected to out_spawned in {0}", graph_context);
            var spawn_objects = new List<GameObject>(5);

            // Whether in_resources is wired decides what the Resource data means: a single prefab
            // path, or a folder prefix.
            if (m_Variables_in_resources.Length == 0)
            {
                string resource_name = (string)(graph_context.GetNodeDataValues(this)[(int)Fields.Resource]); // custom data from the compiled graph
                GameObject original = (GameObject)Resources.Load(resource_name);
                if (original != null)
                {
                    spawn_objects.Add(original);
                }
                else
                {
                    Debug.LogError(string.Format("Spawn Node in {0} failed to create resource to spawn {1}", graph_context, resource_name));
                }
            }
            else
            {
                // resource folder - must end with a forward slash
                string resource_folder = (string)(graph_context.GetNodeDataValues(this)[(int)Fields.Resource]);
                // A folder value without a trailing slash becomes an empty prefix, so names then
                // load from the Resources root. For example, "units/" with "orc" loads
                // "units/orc", while "units" with "orc" loads just "orc".
                if (!resource_folder.EndsWith("/"))
                {
                    resource_folder = string.Empty;
                }

                foreach (var resource_variable in m_Variables_in_resources)
                {
                    string resource_name = (string)resource_variable.GetValue(graph_context);
                    GameObject original = (GameObject)Resources.Load(resource_folder+resource_name);
                    if (original != null)
                    {
                        spawn_objects.Add(original);
                    }
                    else
                    {
                        Debug.LogError(string.Format("Spawn Node in {0} failed to create resource to spawn {1}", graph_context, resource_name));
                    }

                }
            }

            // When nothing loaded, out_spawned is left unchanged but spawned still fires. Copies
            // take the prefab's name, which drops the "(Clone)" suffix that Instantiate adds.
            if (spawn_objects.Count == 1)
            {
                GameObject new_object = GameObject.Instantiate<GameObject>(spawn_objects[0]);
                new_object.name = spawn_objects[0].name;
                m_Variables_out_spawned[0].SetValue(graph_context, new_object);
            }
            else if (spawn_objects.Count>1)
            {
                // The array keeps the order of the in_resources variables, minus any names that
                // failed to load.
                object[] retValues = new object[spawn_objects.Count];
                int i = 0;
                foreach (var go in spawn_objects)
                {
                    GameObject new_object = GameObject.Instantiate<GameObject>(go);
                    new_object.name = go.name;
                    retValues[i] = new_object;
                    i++;
                }
                m_Variables_out_spawned[0].SetValue(graph_context, retValues);
            }

            FireOutput(graph_context, m_Output_spawned);
        }
    }
}
