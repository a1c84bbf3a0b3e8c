/*
 * C implements IEnumerable and has a two-int Add, so it accepts collection initializers such as {
 * {1, 2} }.
 */
using UnityEngine;
using System.Collections;

public class Test : MonoBehaviour
{
    class C : IEnumerable
    {
        public C() { }
        public void Add(int a, int b) { }
        public IEnumerator GetEnumerator() { yield break; }
    }

    void Start()
    {
    }
}

public class Test2 : Test
{
}
