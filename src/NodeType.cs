/*
 * Numeric codes for a network node's kind and value type, compared with BNodeDll's Kind and Type.
 */
namespace BNClassify
{
	public enum NodeKind
	{
		NatureNode            = 1,
		ConstantNode          = 2,
		DecisionNode          = 3,
		UtilityNode           = 4,
		DisconnectedNode      = 5,
		AdversaryNode         = 6,
	};

	public enum NodeType
	{
		ContinuousType   = 1,
		DiscreteType     = 2,
		TextType         = 3,
	};

}
