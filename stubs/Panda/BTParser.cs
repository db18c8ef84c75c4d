// Stand-in for Panda BT: reads the behaviour tree scripts and binds their task calls to [Task] methods.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Panda
{
	internal static class BTParser
	{
		private class ScriptError : Exception
		{
			public ScriptError(string inWhere, string inMessage) : base("Panda script error: " + inWhere + ": " + inMessage) {}
		}

		private static readonly Regex sNodeRegex = new Regex(@"^(\w+)\s*(?:\((.*)\))?$");

		// The tree "Root" of the scripts, with every task bound to the methods of inObject's MonoBehaviours;
		// null (and one Debug.LogError) when a script has an error.
		public static BTNode Parse(TextAsset[] inScripts, GameObject inObject)
		{
			try
			{
				Dictionary<string, BTNode> trees = new Dictionary<string, BTNode>();
				List<BTNode> nodes = new List<BTNode>();

				foreach(TextAsset script in inScripts ?? new TextAsset[0])
				{
					ParseScript(script, trees, nodes);
				}

				BTNode root;

				if(!trees.TryGetValue("Root", out root))
				{
					throw new ScriptError("\"" + inObject.name + "\"", "no tree(\"Root\")");
				}

				Dictionary<string, KeyValuePair<object, MethodInfo>> tasks = FindTasks(inObject);

				foreach(BTNode node in nodes)
				{
					Bind(node, trees, tasks);
				}

				return root;
			}
			catch(ScriptError e)
			{
				Debug.LogError(e.Message);
				return null;
			}
		}

		// One node a line; a child is indented deeper than its parent, and siblings alike.
		private static void ParseScript(TextAsset inScript, Dictionary<string, BTNode> inTrees, List<BTNode> inNodes)
		{
			string[] lines = inScript.text.Split('\n');
			List<BTNode> parents = new List<BTNode>();

			for(int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].TrimEnd('\r');
				int comment = line.IndexOf("//", StringComparison.Ordinal);

				if(comment >= 0)
				{
					line = line.Substring(0, comment);
				}

				string text = line.Trim();

				if(text.Length == 0)
				{
					continue;
				}

				BTNode node = ParseNode(text, inScript.name + "(line " + (i + 1) + ")");
				node.mIndent = line.Substring(0, line.Length - line.TrimStart().Length);

				while(parents.Count > 0 && !IsDeeper(node.mIndent, parents[parents.Count - 1].mIndent))
				{
					parents.RemoveAt(parents.Count - 1);
				}

				if(parents.Count == 0)
				{
					if(node.mKind != BTKind.TreeRef)
					{
						throw new ScriptError(node.mWhere, "bad indentation: tree(\"Name\") expected");
					}

					if(inTrees.ContainsKey(node.mName))
					{
						throw new ScriptError(node.mWhere, "tree \"" + node.mName + "\" is defined twice");
					}

					node.mKind = BTKind.Tree;
					inTrees[node.mName] = node;
				}
				else
				{
					BTNode parent = parents[parents.Count - 1];

					if(parent.mChildren.Count > 0 && parent.mChildren[0].mIndent != node.mIndent)
					{
						throw new ScriptError(node.mWhere, "bad indentation");
					}

					parent.mChildren.Add(node);
				}

				parents.Add(node);
				inNodes.Add(node);
			}
		}

		private static bool IsDeeper(string inIndent, string inParentIndent)
		{
			return inIndent.Length > inParentIndent.Length && inIndent.StartsWith(inParentIndent, StringComparison.Ordinal);
		}

		private static BTNode ParseNode(string inText, string inWhere)
		{
			Match match = sNodeRegex.Match(inText);

			if(!match.Success)
			{
				throw new ScriptError(inWhere, "cannot read \"" + inText + "\"");
			}

			BTNode node = new BTNode();
			node.mWhere = inWhere;
			node.mName = match.Groups[1].Value;
			node.mArgs = ParseArgs(match.Groups[2].Value, inWhere);

			switch(node.mName)
			{
				case "tree": node.mKind = BTKind.TreeRef; break;
				case "sequence": node.mKind = BTKind.Sequence; break;
				case "fallback": node.mKind = BTKind.Fallback; break;
				case "not": node.mKind = BTKind.Not; break;
				// Only tree, sequence, fallback and not are structural nodes in this stub. Panda
				// BT's other structural nodes, such as parallel, race, random, repeat, while and
				// mute, fall to this default and are looked up as task names here, so a script
				// using them fails with "unknown task" unless a [Task] method has that name.
				default: node.mKind = BTKind.Task; break;
			}

			if(node.mKind == BTKind.TreeRef)
			{
				if(node.mArgs.Count != 1 || !(node.mArgs[0] is string))
				{
					throw new ScriptError(inWhere, "bad argument: tree(\"Name\") expected");
				}

				node.mName = (string)node.mArgs[0];
			}
			else if(node.mKind != BTKind.Task && node.mArgs.Count > 0)
			{
				throw new ScriptError(inWhere, "bad argument: " + node.mName + " takes none");
			}

			return node;
		}

		// Comma separated literals: true/false, "string", int (5), float (5.0).
		private static List<object> ParseArgs(string inText, string inWhere)
		{
			List<object> args = new List<object>();

			if(inText.Trim().Length == 0)
			{
				return args;
			}

			bool isQuoted = false;
			int start = 0;

			for(int i = 0; i <= inText.Length; i++)
			{
				if(i < inText.Length && inText[i] == '"')
				{
					isQuoted = !isQuoted;
				}
				else if(i == inText.Length || (inText[i] == ',' && !isQuoted))
				{
					args.Add(ParseLiteral(inText.Substring(start, i - start).Trim(), inWhere));
					start = i + 1;
				}
			}

			return args;
		}

		private static object ParseLiteral(string inText, string inWhere)
		{
			int intValue;
			float floatValue;

			if(inText == "true" || inText == "false")
			{
				return inText == "true";
			}

			if(inText.Length >= 2 && inText[0] == '"' && inText[inText.Length - 1] == '"')
			{
				return inText.Substring(1, inText.Length - 2);
			}

			if(int.TryParse(inText, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out intValue))
			{
				return intValue;
			}

			if(float.TryParse(inText, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
			{
				return floatValue;
			}

			throw new ScriptError(inWhere, "bad argument \"" + inText + "\"");
		}

		// The [Task] methods, private ones too, of the object's MonoBehaviours and their base types; the first of a name wins.
		private static Dictionary<string, KeyValuePair<object, MethodInfo>> FindTasks(GameObject inObject)
		{
			Dictionary<string, KeyValuePair<object, MethodInfo>> tasks = new Dictionary<string, KeyValuePair<object, MethodInfo>>();

			foreach(MonoBehaviour behaviour in inObject.GetComponents<MonoBehaviour>())
			{
				for(Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
				{
					foreach(MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if(method.IsDefined(typeof(TaskAttribute), false) && !tasks.ContainsKey(method.Name))
						{
							tasks[method.Name] = new KeyValuePair<object, MethodInfo>(behaviour, method);
						}
					}
				}
			}

			return tasks;
		}

		// Resolves tree references and task calls, and checks each node's children.
		private static void Bind(BTNode inNode, Dictionary<string, BTNode> inTrees, Dictionary<string, KeyValuePair<object, MethodInfo>> inTasks)
		{
			int count = inNode.mChildren.Count;
			bool isLeaf = inNode.mKind == BTKind.TreeRef || inNode.mKind == BTKind.Task;

			if(isLeaf ? count > 0 : count == 0 || (count > 1 && (inNode.mKind == BTKind.Tree || inNode.mKind == BTKind.Not)))
			{
				throw new ScriptError(inNode.mWhere, "bad indentation: " + inNode.mName + (isLeaf ? " takes no children" : count == 0 ? " needs a child" : " takes one child"));
			}

			if(inNode.mKind == BTKind.TreeRef && !inTrees.TryGetValue(inNode.mName, out inNode.mTree))
			{
				throw new ScriptError(inNode.mWhere, "unknown tree \"" + inNode.mName + "\"");
			}

			if(inNode.mKind != BTKind.Task)
			{
				return;
			}

			KeyValuePair<object, MethodInfo> task;

			if(!inTasks.TryGetValue(inNode.mName, out task))
			{
				throw new ScriptError(inNode.mWhere, "unknown task \"" + inNode.mName + "\"");
			}

			ParameterInfo[] parameters = task.Value.GetParameters();

			if(parameters.Length != inNode.mArgs.Count)
			{
				throw new ScriptError(inNode.mWhere, "bad argument: " + inNode.mName + " takes " + parameters.Length);
			}

			inNode.mTarget = task.Key;
			inNode.mMethod = task.Value;
			inNode.mValues = new object[parameters.Length];

			for(int i = 0; i < parameters.Length; i++)
			{
				object arg = inNode.mArgs[i];
				Type type = parameters[i].ParameterType;

				if(type == typeof(float) && arg is int)
				{
					arg = (float)(int)arg;
				}

				if(arg.GetType() != type)
				{
					throw new ScriptError(inNode.mWhere, "bad argument " + (i + 1) + " of " + inNode.mName + ": " + type.Name + " expected");
				}

				inNode.mValues[i] = arg;
			}
		}
	}
}
