//shared maths constants.
public static class GI_Math {
	//metres per second to miles per hour.
	public const float MPSTOMPH = 2.236936f;
}
