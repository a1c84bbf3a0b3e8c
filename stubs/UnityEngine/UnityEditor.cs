// Stand-in: an empty UnityEditor namespace, so that the editor-only using in SceneProcessor resolves.
namespace UnityEditor { }
