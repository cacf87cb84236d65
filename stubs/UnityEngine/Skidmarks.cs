// Stands in for the outside script Skidmarks: a ring of skid marks, each linked to the mark before
// it in its strip. The host puts the smoke (a ParticleEmitter) on a child object, where Car finds it.
using UnityEngine;

public class Skidmarks : MonoBehaviour
{
    public struct Mark
    {
        public Vector3 pos, normal;
        public float intensity;
        public int lastIndex; // the mark before this one in its strip, -1 for the first
    }

    public int maxMarks = 1024;
    Mark[] marks;
    int next;

    public int MarkCount { get; private set; }
    public Mark GetMark(int i) => marks[i];

    // Adds a mark linked to lastIndex (-1 starts a new strip) and returns its index.
    public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex)
    {
        if (marks == null || marks.Length != maxMarks) { marks = new Mark[maxMarks]; next = 0; MarkCount = 0; }
        int index = next;
        marks[index] = new Mark { pos = pos, normal = normal, intensity = intensity, lastIndex = lastIndex };
        next = (next + 1) % maxMarks;
        if (MarkCount < maxMarks) MarkCount++;
        return index;
    }
}
