/*
 * Lets a component run its own fade-out as a coroutine, told whether the next screen is
 * standalone.
 */
using System.Collections;

public interface ICustomScreenFade
{
	IEnumerator CustomFadeOut(bool nextIsStandalone);
}
