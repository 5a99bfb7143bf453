/*
 * Adds no members to Exception; catch blocks can pick out these errors by type.
 */
using System;

namespace Assets.scripts.moduleImplementations.GEManagerImpl.InGameFixes {
	public class InGameModelException : Exception {
	}
}
