// Stand-in for Panda BT: a node of a parsed behaviour tree and how a Tick runs it.
using System.Collections.Generic;
using System.Reflection;

namespace Panda
{
	internal enum BTKind { Tree, TreeRef, Sequence, Fallback, Not, Task }

	internal class BTNode
	{
		public BTKind mKind;
		public string mName;// tree name (Tree, TreeRef) or task name
		public string mWhere;// "script(line n)" for error messages
		public string mIndent;// the line's leading whitespace, for parsing
		public List<object> mArgs;// literal arguments: bool, int, float, string
		public List<BTNode> mChildren = new List<BTNode>();

		public BTNode mTree;// TreeRef: the tree it runs
		public object mTarget;// Task: the component and method it calls
		public MethodInfo mMethod;
		public object[] mValues;

		private int mIndex;// Sequence, Fallback: the child that runs next
		private readonly Task mTask = new Task();

		public Status Tick()
		{
			switch(mKind)
			{
				case BTKind.Tree:
					return mChildren[0].Tick();
				case BTKind.TreeRef:
					return mTree.Tick();
				case BTKind.Not:
					Status status = mChildren[0].Tick();
					return status == Status.Running ? status : status == Status.Succeeded ? Status.Failed : Status.Succeeded;
				case BTKind.Task:
					return TickTask();
			}

			// a sequence goes on while its children succeed, a fallback while they fail; a running child is kept
			Status goOn = mKind == BTKind.Sequence ? Status.Succeeded : Status.Failed;

			for(; mIndex < mChildren.Count; mIndex++)
			{
				Status childStatus = mChildren[mIndex].Tick();

				if(childStatus == Status.Running)
				{
					return childStatus;
				}

				if(childStatus != goOn)
				{
					mIndex = 0;
					return childStatus;
				}
			}

			mIndex = 0;
			return goOn;
		}

		// a bool task is done at once; a void task runs (and is called each Tick) until it calls Succeed or Fail
		private Status TickTask()
		{
			Task.current = mTask;
			mTask.mStatus = Status.Running;

			object result = mMethod.Invoke(mTarget, BindingFlags.DoNotWrapExceptions, null, mValues, null);

			if(mMethod.ReturnType == typeof(bool))
			{
				mTask.mStatus = (bool)result ? Status.Succeeded : Status.Failed;
			}

			return mTask.mStatus;
		}
	}
}
