/*
 * Reads a cursor position and a background value from emulated memory through watches and mirrors
 * the cursor onto a UI element. A beast object is shown whenever the background value differs from
 * one constant. Pressing A casts a ray from the cursor into a subscene camera. Each hit lowers
 * health and plays a hit sound and a damage animation; when health reaches zero it plays a death
 * sound and death animation instead and disables the beast's Rotate component.
 */
using torrirex.common;
using UnityEngine;
using UnityEngine.Audio;
using UnityHawk;

[ExecuteInEditMode]
public class _20251120Controller : MonoBehaviour
{
    public Emulator emulator;
    public RectTransform virtualCursor;
    public Subscene beastMicroscene;
    public GameObject beastObject;
    public Animator animator;
    AudioSource audioSource;
    public AudioResource hitClip;
    public AudioResource deathClip;

    public int health = 3;

    ulong cursorXAddr = 0x12C46A;
    ulong cursorYAddr = 0x12C47A;
    ulong bgPixelDataAddr = 0x7FB016;

    Vector2 cursorPosition => new Vector2(cursorX.Value, cursorY.Value);
    int bgPixelDataValue => (int)bgPixelData.Value;

    Watch cursorX, cursorY, bgPixelData;

    public int testLayer;

    void OnEnable()
    {
        // Two-byte big-endian reads; Value stays 0 until the emulator runs and the watch callback
        // fires. They are made on the first enable only, so later enables add no more watches.
        cursorX ??= new Watch(emulator, cursorXAddr, 2, true);
        cursorY ??= new Watch(emulator, cursorYAddr, 2, true);
        bgPixelData ??= new Watch(emulator, bgPixelDataAddr, 2, true);

        audioSource = GetComponent<AudioSource>();
        beastObject.SetActive(false);
    }

    void Update()
    {
        // Runs every frame, so the beast's visibility follows the watched value continuously and
        // replaces the hidden state set in OnEnable.
        beastObject.SetActive(bgPixelDataValue != 0x3319);

        // Y is negated so that larger emulator Y values place the cursor lower on the UI element.
        Vector2 correctedPosition = new Vector2(cursorX.Value, -(int)cursorY.Value);
        virtualCursor.anchoredPosition = correctedPosition;

        if(Input.GetKeyDown(KeyCode.A))
        {
            
            // Adding pixelHeight turns the negated Y into a screen coordinate measured from the
            // bottom; e.g. cursor (40, 30) on a 224-pixel-high camera becomes screen point (40,
            // 194).
            Vector2 screenPos = new Vector2(correctedPosition.x, beastMicroscene.Camera.pixelHeight + correctedPosition.y);
            Debug.Log($"Raycasting at screen pos: {screenPos}");

            // Once health reaches 0, further presses can still cast rays but never count as hits
            // or play sounds.
            if (Physics.Raycast(beastMicroscene.Camera.ScreenPointToRay(screenPos), out RaycastHit hit) && health > 0)
            {
                Debug.Log($"Hit: {hit.collider.gameObject.name}");

                health--;
                if(health <= 0)
                {
                    audioSource.resource = deathClip;
                    audioSource.Play();
                    animator.SetTrigger("Die");
                    beastObject.GetComponent<Rotate>().enabled = false;
                }
                else
                {
                    audioSource.resource = hitClip;
                    audioSource.Play();
                    animator.SetTrigger("Damage");
                }
            }
        }
    }

    /// <summary>
    /// Keeps the latest unsigned value read from one emulator address. The constructor subscribes
    /// to OnRunning, and every time that event fires a WatchUnsigned callback is registered that
    /// overwrites Value.
    /// </summary>
    public class Watch
    {
        Emulator emulator;
        ulong address;
        int size;

        public uint Value { get; private set; }

        public Watch(Emulator emulator, ulong address, int size, bool isBigEndian, string domain = null)
        {
            this.emulator = emulator;
            this.address = address;
            this.size = size;

            emulator.OnRunning += () =>
            {
                emulator.WatchUnsigned((long)address, size, isBigEndian, domain, value =>
                {
                    Value = value;
                });
            };

        }


    }
}
