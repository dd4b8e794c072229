using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Tests
{
    /// <summary>The engine rules that the app's jobs rest on: lifecycle, coroutines, Destroy, Instantiate, serialization.</summary>
    public class EngineTests
    {
        private sealed class Probe : MonoBehaviour
        {
            public static readonly List<string> Calls = new List<string>();
            public Probe other;
            public List<int> numbers;
            public string label;
            public UnityEvent changed;
            [SerializeField] private int hidden = 7;
            private int notSerialized = 3;

            public int Hidden => hidden + notSerialized;

            private void Awake() => Calls.Add(name + ":Awake");

            private void OnEnable() => Calls.Add(name + ":OnEnable");

            private IEnumerator Start()
            {
                Calls.Add(name + ":Start");
                yield return new WaitForSeconds(1f);
                Calls.Add(name + ":Waited");
            }

            private void Update() => Calls.Add(name + ":Update");

            private void OnDisable() => Calls.Add(name + ":OnDisable");

            private void OnDestroy() => Calls.Add(name + ":OnDestroy");

            public IEnumerator Count(int n)
            {
                for (int i = 0; i < n; i++)
                {
                    Calls.Add(name + ":Count" + i);
                    yield return null;
                }
            }

            private void Later() => Calls.Add(name + ":Later");
        }

        private static Probe Make(string name, bool active = true)
        {
            Host.EchoLog = false;
            Host.Reset();
            Probe.Calls.Clear();
            var go = new GameObject(name);
            go.SetActive(active);
            return go.AddComponent<Probe>();
        }

        [Fact]
        public void MessagesFollowUnitysOrderAndActivation()
        {
            Probe p = Make("A", false);
            Assert.Empty(Probe.Calls);
            p.gameObject.SetActive(true);
            Host.Step(0.1f);
            Assert.Equal(new[] { "A:Awake", "A:OnEnable", "A:Start", "A:Update" }, Probe.Calls);
            Probe.Calls.Clear();
            p.enabled = false;
            Host.Step(0.1f);
            p.gameObject.SetActive(false);
            Assert.Equal(new[] { "A:OnDisable" }, Probe.Calls);
        }

        [Fact]
        public void CoroutinesWaitAndStopByHandleNameAndDeactivation()
        {
            Probe p = Make("A");
            Host.Step(0.5f);
            Host.Step(0.9f);
            Assert.DoesNotContain("A:Waited", Probe.Calls);
            Host.Step(0.2f);
            Assert.Contains("A:Waited", Probe.Calls);

            Probe.Calls.Clear();
            Coroutine c = p.StartCoroutine(p.Count(5));
            Assert.Equal(new[] { "A:Count0" }, Probe.Calls);
            Host.Step(0.1f);
            p.StopCoroutine(c);
            Host.Step(0.1f);
            Assert.Equal(2, Probe.Calls.FindAll(s => s.StartsWith("A:Count")).Count);

            p.StartCoroutine("Count", 5);
            p.StopCoroutine("Count");
            IEnumerator e = p.Count(5);
            p.StartCoroutine(e);
            p.gameObject.SetActive(false);
            Probe.Calls.Clear();
            Host.Run(0.5f);
            Assert.DoesNotContain(Probe.Calls, s => s.StartsWith("A:Count"));
            Assert.Null(p.StartCoroutine(p.Count(1)));
            Assert.Contains(Host.Log, l => l.Contains("is inactive"));
        }

        [Fact]
        public void InvokeRunsAfterItsDelayAndCanBeCancelled()
        {
            Probe p = Make("A");
            p.Invoke("Later", 1f);
            Host.Run(0.9f, 0.1f);
            Assert.DoesNotContain("A:Later", Probe.Calls);
            Host.Run(0.2f, 0.1f);
            Assert.Contains("A:Later", Probe.Calls);
            p.InvokeRepeating("Later", 0f, 1f);
            p.CancelInvoke("Later");
            Probe.Calls.Clear();
            Host.Run(2f);
            Assert.DoesNotContain("A:Later", Probe.Calls);
        }

        [Fact]
        public void DestroyWaitsForTheEndOfTheFrameThenEqualsNull()
        {
            Probe p = Make("A");
            Host.Step(0.1f);
            UnityEngine.Object.Destroy(p.gameObject);
            Assert.True(p);
            Host.Step(0.1f);
            Assert.False(p);
            Assert.True(p == null);
            Assert.Contains("A:OnDisable", Probe.Calls);
            Assert.Contains("A:OnDestroy", Probe.Calls);
            Assert.Null(GameObject.Find("A"));
        }

        [Fact]
        public void InstantiateCopiesSerializedFieldsAndRemapsInnerReferences()
        {
            Probe p = Make("A");
            var child = new GameObject("B").AddComponent<Probe>();
            child.transform.SetParent(p.transform);
            GameObject outside = new GameObject("Outside");
            p.other = child;
            child.other = p;
            p.numbers.Add(1);
            p.label = "x";
            Probe copy = UnityEngine.Object.Instantiate(p);
            Assert.Equal("A(Clone)", copy.name);
            Probe copiedChild = copy.transform.GetChild(0).GetComponent<Probe>();
            Assert.Same(copiedChild, copy.other);
            Assert.Same(copy, copiedChild.other);
            Assert.Equal(new[] { 1 }, copy.numbers);
            Assert.NotSame(p.numbers, copy.numbers);
            Assert.Equal(10, copy.Hidden);
            Assert.Contains("A(Clone):Awake", Probe.Calls);
            Assert.NotNull(outside);
        }

        [Fact]
        public void NewComponentsHaveSerializerDefaults()
        {
            Probe p = Make("A");
            Assert.NotNull(p.numbers);
            Assert.Equal("", p.label);
            Assert.NotNull(p.changed);
            Assert.Null(p.other);
        }

        [Serializable]
        private class Manifest
        {
            public string version = "none";
            public int count = 5;
            public List<Item> items;
            [SerializeField] private bool flag;
            public bool Flag => flag;
        }

        [Serializable]
        private class Item
        {
            public string name;
        }

        [Fact]
        public void JsonUtilityFollowsUnitysRules()
        {
            Manifest m = JsonUtility.FromJson<Manifest>("{\"version\":\"2.0\",\"unknown\":1,\"items\":[{\"name\":\"a\"}],\"flag\":true}");
            Assert.Equal("2.0", m.version);
            Assert.Equal(5, m.count);
            Assert.Equal("a", m.items[0].name);
            Assert.True(m.Flag);
            Assert.Contains("\"flag\":true", JsonUtility.ToJson(m));
            Assert.ThrowsAny<Exception>(() => JsonUtility.FromJson<Manifest>("{\"version\":"));
        }

        [Fact]
        public void PlayerPrefsSurviveARestartWithoutSave()
        {
            using var run = new AppRun();
            PlayerPrefs.SetString("NAME", "Anna");
            PlayerPrefs.SetFloat("VOL", 0.25f);
            run.Restart();
            Assert.Equal("Anna", PlayerPrefs.GetString("NAME"));
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("VOL"));
            Assert.Equal(3, PlayerPrefs.GetInt("MISSING", 3));
        }

        [Fact]
        public void MathFollowsUnitysSemantics()
        {
            Assert.Equal(2f, Mathf.Round(2.5f));
            Assert.Equal(1f, Mathf.Lerp(0f, 1f, 2f));
            for (int i = 0; i < 50; i++)
            {
                Assert.InRange(UnityEngine.Random.Range(0, 2), 0, 1);
            }
        }
    }
}
