/*
 * Carries a list of AIInputParams driver behaviours as one public field.
 */
using System.Collections.Generic;

public class AICarItem
{
	public List<AIInputParams.AIDriverBehaviour> AIDriversList;
}
