/*
 * Graph-script node classes that let a visual graph drive units in a turn-based battle and change
 * scene objects and values. Each node exposes an Input_ method that takes the running graph's
 * context. The method reads its connected Variable slots through that context, acts on Brawl, the
 * unit helpers or Unity objects, and writes any results into its output Variables. It then fires
 * one of its Receiver arrays, so control moves on to the connected nodes. Nodes that act for the
 * graph's owner get their unit from AIHelpers.GetOwnerUnit, which caches it in the context's
 * UserData. Many nodes branch, picking a success or a failure receiver set from the outcome.
 */
using UnityEngine;


namespace Pelvivio.GraphScript.Nodes
{
	/// <summary>
	/// Makes the owner unit attack a target that is given either as a Unit or as a TileNode, then
	/// branches on the outcome.
	/// </summary>
	internal class AIAttack : Node
	{
		Receiver[] m_Output_success;
		Receiver[] m_Output_failed;
		Variable[] m_Variables_in_target;

		internal void Input_attack( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_in_target.Length == 1, "AIAttack node must have one AI Unit connected to in_target in {0}",
						 graph_context );

			var   attacker = AIHelpers.GetOwnerUnit( graph_context );
			Unit target = null;

			// The connected value is read again for each type test and each cast; any other type
			// leaves target null.
			if ( m_Variables_in_target[ 0 ].GetValue( graph_context ) is Unit )
				target = (Unit)m_Variables_in_target[ 0 ].GetValue( graph_context );
			else if ( m_Variables_in_target[ 0 ].GetValue( graph_context ) is TileNode )
			{
				TileNode unitTile = (TileNode)m_Variables_in_target[ 0 ].GetValue( graph_context );
				// For a tile, only the first unit in its units list is attacked, and an empty tile
				// gives no target.
				target        = unitTile.units.Count > 0 ? (Unit)unitTile.units[ 0 ] : null;
			}

			// A null target short-circuits, so Attack is not called and the node takes the failed
			// branch.
			bool success = target != null && attacker.Attack( target );

			// The flag is written on every attempt, so a failed or skipped attack sets it to
			// false.
			Brawl.UnitIsAttacking = success;

			if ( success )
			{
				// The two units are turned toward each other only after a successful attack.
				UnitHelpers.UnitLookAt( attacker, target.transform, 0.1f );
				UnitHelpers.UnitLookAt( target, attacker.transform, 0.1f );
			}
			FireOutput( graph_context, success ? m_Output_success : m_Output_failed );
		}
	}

	internal class AICanAttack : Node
	{
		Receiver[] m_Output_yes;
		Receiver[] m_Output_no;
		Variable[] m_Variables_in_target;

		internal void Input_attack( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_in_target.Length == 1, "AICanAttack node must have one AI Unit connected to in_target in {0}",
						 graph_context );

			var   attacker = AIHelpers.GetOwnerUnit( graph_context );
			// The value is cast straight to Unit, so unlike AIAttack this node does not accept a
			// TileNode target.
			Unit target    = (Unit)m_Variables_in_target[ 0 ].GetValue( graph_context );

			bool yes = attacker.CanAttack( target );
			FireOutput( graph_context, yes ? m_Output_yes : m_Output_no );
		}
	}

	/// <summary>
	/// Picks the PLAYER1 unit that has the most neighbouring units and stores it in out_node.
	/// </summary>
	internal class AIFindBestPlayerChainTileNode : Node
	{
		Receiver[] m_Output_found;
		Receiver[] m_Output_not_found;
		Variable[] m_Variables_out_node;

		internal void Input_find( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_out_node.Length == 1, "AIFindBestPlayerChainTileNode node must have one AI Unit connected to out_node in {0}",
						 graph_context );

			var units = Brawl.GetUnits( (int)Brawl.PlayerId.PLAYER1 );
			var unit  = UnitHelpers.FindUnitWithMostNeighbouringUnits( units );

			// The result is written even when it is null, so a not-found outcome also overwrites
			// whatever out_node held before.
			m_Variables_out_node[ 0 ].SetValue( graph_context, unit );
			FireOutput( graph_context, unit != null ? m_Output_found : m_Output_not_found );
		}
	}

	/// <summary>
	/// Picks the PLAYER1 unit closest to the owner unit's transform.
	/// </summary>
	internal class AIFindClosestPlayerTileNode : Node
	{
		Receiver[] m_Output_found;
		Receiver[] m_Output_not_found;
		Variable[] m_Variables_out_node;

		internal void Input_find( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_out_node.Length == 1, "AIFindClosestPlayerTileNode node must have one AI Unit connected to out_node in {0}",
						 graph_context );

			var   component = AIHelpers.GetOwnerUnit( graph_context );
			var   units   = Brawl.GetUnits( (int)Brawl.PlayerId.PLAYER1 );
			// Distance is measured from the graph owner's unit, not from any connected input.
			Unit unit    = SpatialHelpers.FindClosest( units, component.transform );

			m_Variables_out_node[ 0 ].SetValue( graph_context, unit );
			FireOutput( graph_context, unit != null ? m_Output_found : m_Output_not_found );
		}
	}

	/// <summary>
	/// Picks a PLAYER1 unit that stands on a tile of type Win, if any does.
	/// </summary>
	internal class AIFindPlayerWinTileNode : Node
	{
		Receiver[] m_Output_found;
		Receiver[] m_Output_not_found;
		Variable[] m_Variables_out_node;

		internal void Input_find( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_out_node.Length == 1, "AIFindPlayerWinTileNode node must have one AI Unit connected to out_node in {0}",
						 graph_context );

			var units = Brawl.GetUnits( (int)Brawl.PlayerId.PLAYER1 ); 
			var   unit  = UnitHelpers.FindUnitOnTileType( units, TileNode.TileType.Win );

			m_Variables_out_node[ 0 ].SetValue( graph_context, unit );
			FireOutput( graph_context, unit != null ? m_Output_found : m_Output_not_found );
		}
	}

	/// <summary>
	/// Picks a PLAYER1 unit at random through UnitHelpers.GetRandomUnit.
	/// </summary>
	internal class AIFindRandomPlayerTileNode : Node
	{
		Receiver[] m_Output_found;
		Receiver[] m_Output_not_found;
		Variable[] m_Variables_out_node;

		internal void Input_find( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_out_node.Length == 1, "AIFindRandomPlayerTileNode node must have one AI Unit connected to out_node in {0}",
						 graph_context );

			var   units  = Brawl.GetUnits( (int)Brawl.PlayerId.PLAYER1 );
			Unit unit = UnitHelpers.GetRandomUnit( units );

			m_Variables_out_node[ 0 ].SetValue( graph_context, unit );
			FireOutput( graph_context, unit != null ? m_Output_found : m_Output_not_found );
		}
	}

	/// <summary>
	/// Picks the PLAYER1 unit that UnitHelpers.FindWeakestUnit selects.
	/// </summary>
	internal class AIFindWeakestPlayerTileNode : Node
	{
		Receiver[] m_Output_found;
		Receiver[] m_Output_not_found;
		Variable[] m_Variables_out_node;

		internal void Input_find( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_out_node.Length == 1, "AIFindWeakestPlayerTileNode node must have one AI Unit connected to out_node in {0}",
						 graph_context );

			var units = Brawl.GetUnits( (int)Brawl.PlayerId.PLAYER1 );
			Unit unit = UnitHelpers.FindWeakestUnit( units );

			m_Variables_out_node[ 0 ].SetValue( graph_context, unit );
			FireOutput( graph_context, unit != null ? m_Output_found : m_Output_not_found );
		}
	}

	/// <summary>
	/// Reports current health, maximum health and health percentage for a unit passed in directly
	/// or as a GameObject.
	/// </summary>
	internal class AIGetHealth : Node
	{
		Receiver[] m_Output_done;
		Variable[] m_Variables_in_ai;
		Variable[] m_Variables_out_health;
		Variable[] m_Variables_out_max_health;
		Variable[] m_Variables_out_health_percentage;

		internal void Input_get( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_in_ai.Length == 1, "AIGetHealth node must have one AI Unit connected to in_ai in {0}",
						 graph_context );

			var component = m_Variables_in_ai[ 0 ].GetValue( graph_context ) as Unit;

			if ( component == null )
			{
				// Fallback for a GameObject input: the Unit is searched on it and its children.
				var aigo = m_Variables_in_ai[ 0 ].GetValue( graph_context ) as UnityEngine.GameObject;
				if ( aigo != null )
					component = aigo.GetComponentInChildren<Unit>();
			}

			// With no unit, or a unit without a unit type, done fires without writing any output,
			// so the outputs keep their old values.
			if ( component == null || component._unitType == null )
			{
				FireOutput( graph_context, m_Output_done );
				return;
			}

			var health           = component._unitType.Health.HealthExact;
			var max_health       = component._unitType.Health.HealthMax;
			// Both values are cast to float before dividing, so fractions survive: 30 of 40 gives
			// 0.75 × 100 = 75. A zero maximum gives an infinite or NaN percentage rather than an
			// exception.
			var health_perc      = (float)health / (float)max_health * 100.0f;

			// Each of the three outputs is optional and is written only when exactly one variable
			// is connected to it.
			if ( m_Variables_out_health != null && m_Variables_out_health.Length == 1 )
				m_Variables_out_health[ 0 ].SetValue( graph_context, health );

			if ( m_Variables_out_max_health != null && m_Variables_out_max_health.Length == 1 )
				m_Variables_out_max_health[ 0 ].SetValue( graph_context, max_health );

			if ( m_Variables_out_health_percentage != null && m_Variables_out_health_percentage.Length == 1 )
				m_Variables_out_health_percentage[ 0 ].SetValue( graph_context, health_perc );

			FireOutput( graph_context, m_Output_done );
		}
	}

	internal class AIGetOpposingUnits : Node
	{
		Receiver[] m_Output_done;
		Variable[] m_Variables_out_units;

		internal void Input_get( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_out_units.Length == 1, "AIGetOpposingUnits node must have one VariableObject connected to out_units in {0}",
						 graph_context );


			var   component  = AIHelpers.GetOwnerUnit( graph_context );
			// An owner on PLAYER1 gets the ENEMY units; an owner on any other side gets the
			// PLAYER1 units.
			int   otherSide = (component.playerSide == (int)Brawl.PlayerId.PLAYER1) ? (int)Brawl.PlayerId.ENEMY : (int)Brawl.PlayerId.PLAYER1;
			Unit[] units    = Brawl.GetUnits( otherSide ).ToArray();

			// The output holds Unit components as an array, not GameObjects.
			m_Variables_out_units[ 0 ].SetValue( graph_context, units );
			FireOutput( graph_context, m_Output_done );
		}
	}

	internal class AIGetTileCountTo : Node
	{
		Receiver[] m_Output_done;
		Variable[] m_Variables_in_ai;
		Variable[] m_Variables_in_target;
		Variable[] m_Variables_out_tile_count;

		internal void Input_get( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_in_ai.Length == 1, "AIGetTileCountTo node must have one AI Unit connected to in_ai in {0}",
						 graph_context );
			Debug.Assert( m_Variables_in_target.Length == 1, "AIGetTileCountTo node must have one AI Unit connected to in_target in {0}",
						 graph_context );
			Debug.Assert( m_Variables_out_tile_count.Length == 1, "AIGetTileCountTo node must have one float or integer variable connected to out_tile_count in {0}",
						 graph_context );

			// Unlike most AI nodes here, the measuring unit comes from in_ai, not from the graph
			// owner.
			Unit component = (Unit)m_Variables_in_ai[ 0 ].GetValue( graph_context );

			Unit otherComponent = (Unit)m_Variables_in_target[ 0 ].GetValue( graph_context );

			// The count runs from the tile node the first unit stands on to the target's tile
			// node, as TileCountTo computes it.
			var tile_count = component.node.TileCountTo( otherComponent.node );

			m_Variables_out_tile_count[ 0 ].SetValue( graph_context, tile_count );
			FireOutput( graph_context, m_Output_done );
		}
	}

	internal class AIGetType : Node
	{
		Receiver[] m_Output_done;
		Variable[] m_Variables_in_ai;
		Variable[] m_Variables_out_type;

		internal void Input_get( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_in_ai.Length == 1, "AIGetType node must have one AI Unit connected to in_ai in {0}",
						 graph_context );
			Debug.Assert( m_Variables_out_type.Length == 1, "AIGetType node must have one String connected to out_type in {0}",
						 graph_context );

			Unit component   = (Unit)m_Variables_in_ai[ 0 ].GetValue( graph_context );

			// The unit type's Id is written out; the assert expects a String variable on out_type.
			m_Variables_out_type[ 0 ].SetValue( graph_context, component._unitType.Id );
			FireOutput( graph_context, m_Output_done );
		}
	}

	internal class AIGetUnit : Node
	{
		Receiver[] m_Output_done;
		Variable[] m_Variables_out_unit;

		internal void Input_get( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_out_unit.Length == 1, "AIGetUnit node must have one VariableObject connected to out_unit in {0}",
						 graph_context );

			// Exposes the graph owner's Unit, so other nodes can take it through a variable.
			var component = AIHelpers.GetOwnerUnit( graph_context );

			m_Variables_out_unit[ 0 ].SetValue( graph_context, component );
			FireOutput( graph_context, m_Output_done );
		}
	}

	internal class AIHelpers
	{
		/// <summary>
		/// On first use, looks up the Unit on the owner GameObject and caches it in the context's
		/// UserData. Later calls in the same context return the cached value, and every owner-based
		/// node shares it.
		/// </summary>
		internal static Unit GetOwnerUnit( GraphInstance.Context graph_context )
		{
			if ( graph_context.UserData == null )
				graph_context.UserData = graph_context.OwnerGameObject.GetComponent<Unit>();

			return (Unit)graph_context.UserData;
		}
	}

	internal class AIMoveTo : Node
	{
		Receiver[] m_Output_done;
		Receiver[] m_Output_failed;
		Variable[] m_Variables_in_target;

		internal void Input_move( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_in_target.Length == 1, "AIMoveTo node must have one AI Unit or Tile Node connected to in_target in {0}",
						 graph_context );

			var   component = AIHelpers.GetOwnerUnit( graph_context );

			var  target_object  = m_Variables_in_target[ 0 ].GetValue( graph_context );
			bool success  = false;

			// A null target, or one that is neither a Unit nor a TileNode, leaves success false,
			// so failed fires.
			if ( target_object != null )
			{
				if ( target_object is Unit )
				{
					// For a unit target the owner moves to the tile that
					// GetClosestAttackRangeTileNodeFromUnitToUnit picks on Brawl.Map, not onto the
					// target's own tile.
					TileNode closest_tile = UnitHelpers.GetClosestAttackRangeTileNodeFromUnitToUnit( component, ( Unit )target_object, Brawl.Map);
					success        = Brawl.DoMoveUnit( component, closest_tile );
				}
				else if ( target_object is TileNode )
					success = Brawl.DoMoveUnit( component, (TileNode)target_object );
			}

			FireOutput( graph_context, success ? m_Output_done : m_Output_failed );
		}
	}

	internal class AIStandGround : Node
	{
		Receiver[] m_Output_done;

		internal void Input_stand( GraphInstance.Context graph_context )
		{
			var component = AIHelpers.GetOwnerUnit( graph_context );

			// Takes one from the owner's move actions and clears its attack-move flag, without
			// moving the unit.
			component._currentMoveActions--;
			component._hasAttackMove = false;

			FireOutput( graph_context, m_Output_done );
		}
	}

}



namespace Pelvivio.GraphScript.Nodes
{
	/// <summary>
	/// Activates every GameObject connected to in_object; connected values that are not GameObjects
	/// are skipped.
	/// </summary>
	internal class ActivateObject : Node
	{
		Receiver[]  m_Output_activated;
		Variable[]  m_Variables_in_object;

		internal void Input_activate( GraphInstance.Context graph_context )
		{
			foreach( var out_data in m_Variables_in_object)
			{
				UnityEngine.GameObject go = out_data.GetValue( graph_context ) as UnityEngine.GameObject;
				
				if (go != null)
				{
					// A camera object is pushed onto PelvivioCamera.CameraStack before it is
					// activated.
					if ( go.GetComponent<UnityEngine.Camera>() != null )
					{
						PelvivioCamera.CameraStack.Push( go.GetComponent<UnityEngine.Camera>() );
					}
					go.SetActive( true );
				}
			}

			FireOutput( graph_context, m_Output_activated );
		}
	}
}

namespace Pelvivio.GraphScript.Nodes
{
	/// <summary>
	/// Builds a new object[] from in_list and in_item and writes it to out_list, leaving the input
	/// arrays unchanged.
	/// </summary>
	internal class Add : Node
	{
		Receiver[] m_Output_added;
		Variable[] m_Variables_in_list;
		Variable[] m_Variables_out_list;
		Variable[] m_Variables_in_item;

		internal void Input_add( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_in_list.Length == 1, "Add node requires one connection to in_list in {0}", graph_context );
			Debug.Assert( m_Variables_out_list.Length == 1, "Add node requires one connection to out_list in {0}", graph_context );
			Debug.Assert( m_Variables_in_item.Length == 1, "Add node requires one connection to in_item in {0}", graph_context );

			var list_in = m_Variables_in_list[ 0 ].GetValue( graph_context );
			var item_in = m_Variables_in_item[ 0 ].GetValue( graph_context );

			// Two arrays are concatenated in order: [a, b] and [c] give [a, b, c].
			if ( list_in is object[] && item_in is object[] )
			{
				int add_len      = ((object[])list_in).Length + ((object[])item_in).Length;
				object[] add_arr = new object[add_len];

				((object[])list_in).CopyTo( add_arr, 0);
				((object[])item_in).CopyTo( add_arr, ((object[])list_in).Length );

				m_Variables_out_list[ 0 ].SetValue( graph_context, add_arr );
			}
			else if ( list_in is object[] )
			{
				int add_len      = ((object[])list_in).Length + 1;
				object[] add_arr = new object[add_len];

				((object[])list_in).CopyTo( add_arr, 0 );
				// A single item is appended at the end: [a, b] with x gives [a, b, x].
				add_arr[((object[])list_in).Length] = item_in;

				m_Variables_out_list[ 0 ].SetValue( graph_context, add_arr );
			}
			else if ( item_in is object[] )
			{
				// When only the item is an array, list_in is put in front: x with [c, d] gives [x,
				// c, d].
				int add_len      = ((object[])item_in).Length + 1;
				object[] add_arr = new object[add_len];

				((object[])item_in).CopyTo( add_arr, 1);
				add_arr[ 0 ] = list_in;

				m_Variables_out_list[ 0 ].SetValue( graph_context, add_arr );
			}
			else
			{
				// Two non-array values become a two-element array; a null list_in also lands here,
				// so null with x gives [null, x].
				object[] add_arr = new object[2];
				add_arr[ 0 ]     = list_in;
				add_arr[ 1 ]     = item_in;

				m_Variables_out_list[ 0 ].SetValue( graph_context, add_arr );
			}

			FireOutput( graph_context, m_Output_added );
		}
	}
}

namespace Pelvivio.GraphScript.Nodes
{
	internal class AddTileNodeMask : Node
	{
		/// <summary>
		/// Index of each value in the data array that GetNodeDataValues returns for this node.
		/// </summary>
		private enum Fields
		{
			TileTypeMask = 0,
		};
		Receiver[]  m_Output_added;
		Variable[]  m_Variables_in_tile_node;
		
		internal void Input_add( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_in_tile_node.Length == 1, "AddTileNodeMask node must have an object variable containing a TileNode connected to in_tile_node in {0}", graph_context );
				
			// in_tile_node holds a GameObject, and its TileNode component is looked up; if it has
			// none, only the output fires.
			var go = m_Variables_in_tile_node[ 0 ].GetValue( graph_context ) as UnityEngine.GameObject;
			var tile_node = go.GetComponent<TileNode>();

			if ( tile_node != null )
			{
				int tile_mask = (int)graph_context.GetNodeDataValues(this)[(int)Fields.TileTypeMask];
				// The configured mask is ORed into the existing one, so this node only adds bits:
				// 0b0101 | 0b0010 gives 0b0111.
				tile_node.tileTypeMask = (TileNode.TileType)((int)tile_node.tileTypeMask | tile_mask);
			}

			FireOutput( graph_context, m_Output_added );
		}
		

	}
}

namespace Pelvivio.GraphScript.Nodes
{
	/// <summary>
	/// Adds two graph values and writes the sum to out, choosing the arithmetic from the operand
	/// types and from the type out currently holds.
	/// </summary>
	internal class AddVariable : Node
	{
		Receiver[] m_Output_added;
		Variable[] m_Variables_in_1;
		Variable[] m_Variables_in_2;
		Variable[]  m_Variables_out;

		internal void Input_add( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_in_1.Length == 1, "AddVariable node requires one connection to in_1 in {0}", graph_context );
			Debug.Assert( m_Variables_in_2.Length == 1, "AddVariable node requires one connection to in_2 in {0}", graph_context );
			Debug.Assert( m_Variables_out.Length == 1, "AddVariable node requires one connection to out in {0}", graph_context );

			var in_1 = m_Variables_in_1[ 0 ].GetValue( graph_context );
			var in_2 = m_Variables_in_2[ 0 ].GetValue( graph_context );
			var out_variable = m_Variables_out[ 0 ].GetValue( graph_context );

			bool lhs_is_number = in_1 is float || in_1 is int;
			bool rhs_is_number  = in_2 is float || in_2 is int;
			// An empty out counts as a numeric destination, so the first write sets its type.
			bool can_output_to_out = out_variable is float || out_variable is int || out_variable == null;

			if ( lhs_is_number && rhs_is_number && can_output_to_out )
			{
				// We'll add the result in the appropriate form
				if ( in_1 is int && in_2 is int )
				{
					// Two ints into an int or empty out stay integral: 2 + 3 gives int 5.
					if ( out_variable is int || out_variable == null )
					{
						// Pure integer addition
						int sum = (int)in_1 + (int)in_2;
						m_Variables_out[ 0 ].SetValue( graph_context, sum );
					}
					else
					{
						// Cast to float as destination is float.
						float sum = System.Convert.ToSingle( in_1 ) + System.Convert.ToSingle( in_2 );
					   	// Here out holds a float, so the float sum is written: 2 + 3 gives 5.0f.
					   	m_Variables_out[ 0 ].SetValue( graph_context, out_variable is int  ? (int)sum : sum );
					}
				}
				else
				{
					// Pure floating point
					float sum = System.Convert.ToSingle( in_1 ) + System.Convert.ToSingle( in_2 );
					// Any float operand makes the sum a float; an int out truncates it toward
					// zero, so 1.5f + 2 = 3.5f is stored as 3.
					m_Variables_out[ 0 ].SetValue( graph_context, out_variable is int  ? (int)sum : sum );
				}
			}
			else
			{
			    // Best effort add two objects of the same type, set result into out, also of the same type
				if ( in_1.GetType() == in_2.GetType() )
				{
					if ( out_variable == null || out_variable.GetType() == in_1.GetType() )
					{
						if ( in_1 is string )
						{
							string concat = (string)in_1 + (string)in_2;
							m_Variables_out[ 0 ].SetValue( graph_context, concat );
						}
						else
						if ( in_1 is Vector3 )
						{
							Vector3 sum = (Vector3)in_1 + (Vector3)in_2;
							m_Variables_out[ 0 ].SetValue( graph_context, sum );
						}
						else
						{
							// A matching type other than string or Vector3 only raises an assert
							// and writes nothing.
							Debug.Assert( false , "AddVariable node has unsupported operand type {0} in {1}.", in_1.GetType(), graph_context );
						}
					}
					else
					{
						Debug.LogError( string.Format( "AddVariable node has mismatching operands in {0} ({1} = {2} + {3}).", graph_context, out_variable != null ? out_variable.GetType().ToString() : "null", in_1.GetType(), in_2.GetType() ) );
					}
				}
				else
				{
					// Operands of different types log an error and leave out unchanged.
					Debug.LogError( string.Format( "AddVariable node has mismatching operands in {0} ({1} = {2} + {3}).", graph_context, out_variable != null ? out_variable.GetType().ToString() : "null", in_1.GetType(), in_2.GetType() ) );
				}
			}
				
			// added fires on every path, including the ones that only logged an error and wrote
			// nothing.
			FireOutput( graph_context, m_Output_added );
		}
 	}
}

namespace Pelvivio.GraphScript.Nodes
{
	internal class AttachAsChild : Node
	{
		Receiver[]  m_Output_attached;
		Variable[]  m_Variables_in_object;
		Variable[]  m_Variables_in_parent;
		
		internal void Input_attach( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_in_object.Length == 1, "AttachAsChild node must have one variable connected to in_object in {0}", graph_context );
			Debug.Assert( m_Variables_in_parent.Length == 1, "AttachAsChild node must have one variable connected to in_parent in {0}", graph_context );
				
			// Both inputs are cast straight to GameObject.
			UnityEngine.GameObject parent     = (UnityEngine.GameObject)m_Variables_in_parent[ 0 ].GetValue( graph_context );
			UnityEngine.GameObject attachment = (UnityEngine.GameObject)m_Variables_in_object[ 0 ].GetValue( graph_context );

			// The world pose is read before reparenting and written back after it, so the child
			// keeps its world position and rotation.
			UnityEngine.Quaternion keepRotation = attachment.transform.rotation;
			UnityEngine.Vector3 keepPosition    = attachment.transform.position;
			
			attachment.transform.SetParent( parent.transform, true );
			attachment.transform.rotation = keepRotation;
			attachment.transform.position = keepPosition;
			
			FireOutput( graph_context, m_Output_attached );
		}
	}
}

namespace Pelvivio.GraphScript.Nodes
{
	internal class BrawlGetActiveUnits : Node
	{
		private enum Fields
		{
			UnitType,
		}
		
		Receiver[] m_Output_found;
		Receiver[] m_Output_none;
		Variable[] m_Variables_out_unit_list;
		
		internal void Input_get( GraphInstance.Context graph_context )
		{
			// The configured UnitType value is passed as the int argument of Brawl.GetUnits.
			var units = Brawl.GetUnits( (int)graph_context.GetNodeDataValues(this)[(int)Fields.UnitType] );
			
			bool found = false;
			
			// The list output is optional; without it, only the unit count decides the branch.
			if ( m_Variables_out_unit_list != null && m_Variables_out_unit_list.Length > 0 )
			{
				var list = new UnityEngine.GameObject[ units.Count ];
				int i = 0;
				foreach ( var u in units )
				{
					// The units' GameObjects, not their Unit components, fill the output array.
					list[ i ] = u.gameObject;
					i++;
				}
					
				m_Variables_out_unit_list[ 0 ].SetValue( graph_context, list );
					
				found = list.Length > 0;
			}
			else
			{
				found = units.Count > 0;
			}
					
			FireOutput( graph_context, found ? m_Output_found : m_Output_none );
		}
	}
}

namespace Pelvivio.GraphScript.Nodes
{
	internal class BrawlResign : Node
    {
	    Receiver[] m_Output_resigned;
        internal void Input_resign( GraphInstance.Context graph_context )
        {
        	Brawl.Resign();
					
			// resigned fires straight after Brawl.Resign returns.
			FireOutput( graph_context, m_Output_resigned );
        }
    }
}

namespace Pelvivio.GraphScript.Nodes
{
	internal class BrawlWin : Node
    {
	    Receiver[] m_Output_won;
        internal void Input_win( GraphInstance.Context graph_context )
        {
        	 Brawl.Win( );
					
			// won fires straight after Brawl.Win returns.
			FireOutput( graph_context, m_Output_won );
        }
    }
}

namespace Pelvivio.GraphScript.Nodes
{
	internal class ClearObjectives : Node
    {
		Receiver[] m_Output_cleared;
		
		internal void Input_clear( GraphInstance.Context graph_context )
		{
			// Only fires cleared; it changes no state.
			FireOutput( graph_context, m_Output_cleared );
		}
	}
}

namespace Pelvivio.GraphScript.Nodes
{
	internal class Contains : Node
	{
		Receiver[] m_Output_yes;
		Receiver[] m_Output_no;
		Variable[] m_Variables_in_list;
		Variable[] m_Variables_in_item;

		internal void Input_check( GraphInstance.Context graph_context )
		{
			Debug.Assert( m_Variables_in_list.Length == 1, "Contains node must have one variable connected to in_list in {0}", graph_context );
			Debug.Assert( m_Variables_in_item.Length == 1, "Contains node must have one variable connected to in_item in {0}", graph_context );

			// in_list must hold an object[] for the cast to succeed.
			var list_in = (object[])m_Variables_in_list[ 0 ].GetValue( graph_context );
			var item_in = m_Variables_in_item[ 0 ].GetValue( graph_context );
			
			bool found = false;
			foreach ( var o in list_in )
			{
				// Each element's Equals is called with the item, so boxed values match by value
				// (int 3 equals int 3, but not float 3), and the scan stops at the first match.
				found = o.Equals( item_in );
				if ( found )
					break;
			}

			FireOutput( graph_context, found ? m_Output_yes : m_Output_no );
		}
	}
}
