using UnityEngine;

/// <summary>
/// <para> Custom C# attribute class to show an ID on the inspector </para>
/// </summary>
public class UniqueIdentifierAttribute : PropertyAttribute
{
}
