/*
 * Builds a movement algorithm from its exact class name. Any other string, null included, falls to
 * the default case and returns null, so callers must check the result.
 */
using UnityEngine;

public static class MovementAlgorithmsCreator 
{
	public static ModelMovementAlgorithm Create(string className)
	{
		ModelMovementAlgorithm model = null;
		switch(className)
		{
		case "LinearMovementAlgorithm":
			model = new LinearMovementAlgorithm();
			break;
		case "LinearRotationMovementAlgorithm":
			model = new LinearRotationMovementAlgorithm();
			break;
		case "ParabolicMovementAlgorithm":
			model = new ParabolicMovementAlgorithm();
			break;
		case "QubicRootMovementAlgorithm":
			model = new QubicRootMovementAlgorithm();
			break;
		case "StayMovementAlgorithm":
			model = new StayMovementAlgorithm();
			break;
		default: 
			break;
		}
		return model;
	}

}
