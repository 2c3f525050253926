/// <summary>
/// Parameterless bool delegate, separate from the generic System.Predicate&lt;T&gt;.
/// </summary>
public delegate bool Predicate();
