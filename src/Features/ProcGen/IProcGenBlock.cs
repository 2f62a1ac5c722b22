/// <summary>
/// Generic grid lookup that returns a value of type T for integer coordinates.
/// </summary>
public interface IProcGenBlock<T>
{
	T At(int x, int y);
}
