/*
 * Lists how a lightning bolt can animate: none, random, loop or ping-pong.
 */
namespace DigitalRuby.LightningBolt
{
	public enum LightningBoltAnimationMode
	{
		None,
		Random,
		Loop,
		PingPong
	}
}
