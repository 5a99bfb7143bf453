/*
 * Operator associativity kinds; NonAssociative is the default zero value.
 */
namespace Language.Lua
{
	public enum Associativity
	{
		NonAssociative,
		LeftAssociative,
		RightAssociative
	};
}
