/// <summary>
/// Anything on the play field that sends out lasers once a game update.
/// </summary>
public interface ILaserEmitter {
	void EmitLaser();
}
