// Stand-in: the UnityEditor namespace, so that the editor-only using in SceneProcessor resolves. A namespace
// exists in a referenced assembly only with a type in it.
namespace UnityEditor
{
	public static class EditorNamespace { }
}
