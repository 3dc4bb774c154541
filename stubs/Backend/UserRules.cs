// Stand-in for the game server: the rules by which updateUser applies a posted action to a stored user. They are
// the rules of the client's own actions (src/UserModelActions/*.cs, Modify and DeserialiseArguments), read from
// the server's copy of the config instead of the client's static Configure tables. A missing entry or a wrong
// argument type throws, as it does in the client.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Backend
{
	public static class UserRules
	{
		const int KeysRequiredPerGate = 3;

		public const string TimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss";

		public static string TimeToText(DateTime time)
		{
			return time.ToString(TimeFormat, CultureInfo.InvariantCulture);
		}

		public static DateTime ParseTime(string text)
		{
			DateTime time;
			if (DateTime.TryParseExact(text, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
			{
				return time;
			}
			return DateTime.Parse(text, CultureInfo.InvariantCulture);
		}

		/// <summary>Applies one action ({"action": name, "args": {...}}) to the user.</summary>
		public static void Apply(Dictionary<string, object> user, string action, Dictionary<string, object> args, Dictionary<string, object> config)
		{
			switch (action)
			{
				case "buyProduct": BuyProduct(user, (string)args["product_id"], config); break;
				case "setScore": SetScore(user, (int)(long)args["level_id"], (int)(long)args["stars"], Time(args, "utc_time"), config); break;
				case "updateHealth": UpdateHealth(user, ParseTime((string)args["utc_time"]), config); break;
				case "takeDamage":
					Dictionary<string, object> hurt = Member(user, "crew", (string)args["crew_name"]);
					hurt["health"] = (long)Math.Max(0, (int)(long)hurt["health"] - (int)(long)args["amount"]);
					break;
				case "useItem":
					UseItem(user, (string)args["item_id"], args.ContainsKey("qty") ? (int)(long)args["qty"] : 1,
						args.ContainsKey("crew_name") ? (string)args["crew_name"] : null, config);
					break;
				case "consumePizza":
					foreach (KeyValuePair<string, object> pair in Table(user, "crew"))
					{
						((Dictionary<string, object>)pair.Value)["health"] = (long)(int)(long)Named(config, "RedballCrewPlayer", pair.Key)["health"];
					}
					break;
				case "collectGrind": CollectGrind(user, (int)(long)args["level_id"], ParseTime((string)args["utc_time"]), config); break;
				case "removeSocialMessage":
					// "accept" is read (and must be a bool) as in the client; the message goes either way.
					bool accepted = (bool)args["accept"];
					Table(user, "social_messages").Remove((string)args["message_id"]);
					break;
				case "provideGateKey": ProvideGateKey(user, (int)(long)args["gate_id"], (string)args["key"]); break;
				// Markers: no change to the user (the client reads gate_id all the same).
				case "requestGateKey": int gate = (int)(long)args["gate_id"]; break;
				case "requestPizza": break;
				case "setPremiumBalance": user["premium"] = (long)args["balance"]; break;
				case "setEntitlement": Table(user, "items")[(string)args["entitlement_id"]] = 1L; break;
				default: throw new KeyNotFoundException("unknown action " + action);
			}
		}

		static void BuyProduct(Dictionary<string, object> user, string product_id, Dictionary<string, object> config)
		{
			Dictionary<string, object> product = Named(config, "RedballProduct", product_id);
			int cost = Int(product["price"]);
			string balance = ((string)product["currency"]).Equals("grind") ? "grind" : "premium";
			user[balance] = (long)Math.Max(0, Int(user[balance]) - cost);

			Dictionary<string, object> items = Table(user, "items");
			foreach (Dictionary<string, object> entry in (List<object>)product["items"])
			{
				string item_id = (string)entry["item"];
				int qty = (int)(long)entry["qty"];
				items[item_id] = items.ContainsKey(item_id) ? (long)((int)(long)items[item_id] + qty) : (long)qty;
			}
		}

		static void SetScore(Dictionary<string, object> user, int level, int stars, string time, Dictionary<string, object> config)
		{
			string key = level.ToString(CultureInfo.InvariantCulture);
			Dictionary<string, object> scores = Table(user, "score");
			bool is_new_level = !scores.ContainsKey(key);
			scores[key] = (long)stars;
			user["grind"] = (long)(Int(user["grind"]) + (int)(long)Numbered(config, "RedballLevel", "level_number", level)["grind_reward"]);
			if (!is_new_level)
			{
				return;
			}

			Dictionary<string, object> global = Global(config);
			Dictionary<string, object> crew = Table(user, "crew");
			foreach (Dictionary<string, object> unlock in (List<object>)global["crew_unlocks"])
			{
				string name = (string)unlock["name"];
				if ((long)unlock["level_number"] == level && !crew.ContainsKey(name))
				{
					crew[name] = new Dictionary<string, object>
					{
						{ "health", (long)(int)(long)Named(config, "RedballCrewPlayer", name)["health"] },
						{ "last_update", time }
					};
				}
			}

			Dictionary<string, object> items = Table(user, "items");
			foreach (Dictionary<string, object> unlock in (List<object>)global["item_unlocks"])
			{
				string name = (string)unlock["name"];
				if ((long)unlock["level_number"] == level && !items.ContainsKey(name))
				{
					items[name] = 5L;
				}
			}

			if (Generator(config, level) != null)
			{
				Table(user, "timer")[key] = time;
			}
		}

		static void UpdateHealth(Dictionary<string, object> user, DateTime now, Dictionary<string, object> config)
		{
			Dictionary<string, object> global = Global(config);
			int regen_amount = (int)(long)global["health_regen_amount"];
			float regen_time = (long)global["health_regen_time"];
			foreach (KeyValuePair<string, object> pair in Table(user, "crew"))
			{
				Dictionary<string, object> member = (Dictionary<string, object>)pair.Value;
				int seconds = (int)now.Subtract(ParseTime((string)member["last_update"])).TotalSeconds;
				// int * int / float, rounded half to even, as Mathf.RoundToInt does.
				int health_to_add = (int)Math.Round(seconds * regen_amount / regen_time);
				int max_health = (int)(long)Named(config, "RedballCrewPlayer", pair.Key)["health"];
				member["health"] = (long)Math.Min((float)max_health, (long)member["health"] + health_to_add);
				member["last_update"] = TimeToText(now);
			}
		}

		static void UseItem(Dictionary<string, object> user, string item_id, int qty, string crew_name, Dictionary<string, object> config)
		{
			Dictionary<string, object> items = Table(user, "items");
			items[item_id] = (long)((int)(long)items[item_id] - qty);
			if (crew_name != null)
			{
				long amount = (int)(long)Named(config, "RedballItem", item_id)["health"];
				Dictionary<string, object> member = Member(user, "crew", crew_name);
				int max_health = (int)(long)Named(config, "RedballCrewPlayer", crew_name)["health"];
				member["health"] = (long)Math.Min((float)max_health, (long)member["health"] + amount);
			}
		}

		static void CollectGrind(Dictionary<string, object> user, int level, DateTime now, Dictionary<string, object> config)
		{
			string key = level.ToString(CultureInfo.InvariantCulture);
			Dictionary<string, object> timers = Table(user, "timer");
			DateTime previous = ParseTime((string)timers[key]);
			timers[key] = TimeToText(now);

			Dictionary<string, object> generator = Generator(config, level);
			if (generator == null)
			{
				throw new KeyNotFoundException("no currency generator for level " + key);
			}
			float hours = (float)now.Subtract(previous).TotalHours;
			int generated = Math.Min((int)Math.Round(hours * (int)(long)generator["grind_per_hour"]), (int)(long)generator["maximum_grind"]);
			user["grind"] = (long)(Int(user["grind"]) + generated);
		}

		static void ProvideGateKey(Dictionary<string, object> user, int gate, string key)
		{
			Dictionary<string, object> gates = Table(user, "gates");
			string gate_key = gate.ToString(CultureInfo.InvariantCulture);
			object found;
			if (!gates.TryGetValue(gate_key, out found))
			{
				found = new List<object>();
				gates[gate_key] = found;
			}
			List<object> keys = (List<object>)found;
			if (key.Equals("PAID") || key.Equals("STAR"))
			{
				while (keys.Count < KeysRequiredPerGate)
				{
					keys.Add(key);
				}
			}
			else if (keys.Count < KeysRequiredPerGate && !keys.Contains(key))
			{
				keys.Add(key);
			}
		}

		static string Time(Dictionary<string, object> args, string name)
		{
			return TimeToText(ParseTime((string)args[name]));
		}

		// A balance may be stored as a long or a double (the client reads both).
		static int Int(object value)
		{
			return value is long ? (int)(long)value : (int)(double)value;
		}

		static Dictionary<string, object> Table(Dictionary<string, object> user, string name)
		{
			return (Dictionary<string, object>)user[name];
		}

		static Dictionary<string, object> Member(Dictionary<string, object> user, string table, string name)
		{
			return (Dictionary<string, object>)Table(user, table)[name];
		}

		static Dictionary<string, object> Global(Dictionary<string, object> config)
		{
			return (Dictionary<string, object>)((List<object>)config["RedballGlobal"])[0];
		}

		static Dictionary<string, object> Named(Dictionary<string, object> config, string table, string name)
		{
			foreach (Dictionary<string, object> entry in (List<object>)config[table])
			{
				if ((string)entry["name"] == name)
				{
					return entry;
				}
			}
			throw new KeyNotFoundException(table + " has no " + name);
		}

		// The last entry with the number wins, as in the client's Configure.Levels.
		static Dictionary<string, object> Numbered(Dictionary<string, object> config, string table, string field, int number)
		{
			Dictionary<string, object> found = null;
			foreach (Dictionary<string, object> entry in (List<object>)config[table])
			{
				if ((long)entry[field] == number)
				{
					found = entry;
				}
			}
			if (found == null)
			{
				throw new KeyNotFoundException(table + " has no " + field + " " + number);
			}
			return found;
		}

		static Dictionary<string, object> Generator(Dictionary<string, object> config, int level)
		{
			foreach (Dictionary<string, object> entry in (List<object>)Global(config)["currency_generators"])
			{
				if ((long)entry["level_number"] == level)
				{
					return entry;
				}
			}
			return null;
		}
	}
}
