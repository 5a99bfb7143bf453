/*
 * A tree of CellPosition values in which each node keeps its parent and an ordered child list. It
 * is searched iteratively with an explicit stack.
 */
using System;
using System.Collections.Generic;

public class CellPosTree{

	public class CellPosTreeNode
	{
		private CellPosition content;
		private CellPosTreeNode parent;
		private List<CellPosTreeNode> children = new List<CellPosTreeNode> ();

		public CellPosTreeNode(CellPosition meet, CellPosTreeNode parent)
		{
			this.content = meet;
			this.parent = parent;
		}

		public CellPosTreeNode addChild(CellPosition _child)
		{
			var child = new CellPosTreeNode (_child, this);

			children.Add (child);
			return child;
		}

		public CellPosition getContent()
		{
			return content;
		}

		public CellPosTreeNode getParent()
		{
			return parent;
		}

		public List<CellPosTreeNode> getChildren()
		{
			return children;
		}
	}

	private CellPosTreeNode root;

	public CellPosTree (CellPosition root)
	{
		this.root = new CellPosTreeNode (root, null);
	}

	public CellPosTreeNode getRoot()
	{
		return root;
	}

	/// <summary>
	/// Depth-first search that compares only children's content with ==, so the root's own content
	/// never produces a match.
	/// </summary>
	public bool isContain(CellPosition node)
	{
		var stack = new Stack<CellPosTreeNode> ();
		stack.Push (root);

		while (stack.Count > 0) 
		{
			var currentNode = stack.Pop ();
		
			foreach (var child in currentNode.getChildren()) 
			{
				if(child.getContent() == node)
				{
					return true;
				}
				stack.Push (child);
			}
		}
		return false;
	}

	/// <summary>
	/// Walks the tree with a stack, peeking at the top node and pushing its first child not yet in
	/// history, or popping when none is left. A leaf replaces the result only when deepCount
	/// strictly exceeds the best so far, so the earlier leaf wins a tie.
	/// </summary>
	public CellPosTreeNode getTheDeepestNode()
	{
		var stack = new Stack<CellPosTreeNode> ();
		stack.Push (root);

		var history = new List<CellPosTreeNode> ();
		history.Add(root);

		CellPosTreeNode theDeepestNode = root;
		int maxDeepCount = 0;
		int deepCount = 0;

		// for iteration failure control
		int debugCounter = 0;

		while (stack.Count > 0) 
		{
			++deepCount;

			var currentNode = stack.Peek ();

			bool goingBackward = true;

			if (currentNode.getChildren ().Count > 0) {
				foreach (var child in currentNode.getChildren()) {
					if (!history.Contains (child)) {
						stack.Push (child);
						history.Add (child);

						goingBackward = false;
						break;
					}
				}
			} else {
				if (deepCount > maxDeepCount) {
					maxDeepCount = deepCount;
					theDeepestNode = currentNode;
				}
			}
			if (goingBackward) {
				stack.Pop();
				--deepCount;
			}

			// Each node costs one push step and one pop step, so a tree of n nodes takes 2n − 1
			// steps. A tree of 51 or more nodes therefore logs the message and returns the root.
			if (++debugCounter > 100)
			{
				DebugConsole.Log("getTheDeepestNode(): FAILURE!");
				return root;
			}
		}
		return theDeepestNode;
	}
}
