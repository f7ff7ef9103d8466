/*
 * Moves a grid-snapped character by replaying a buffer of command strings, one command per
 * finished action. Keypad buttons append commands through KeyPressed. Update moves the transform
 * toward the target pos, applies stepwise falling, sets Animator flags, and dispatches the command
 * at CommandPosition once the character has arrived and ActionCompleted is true. Animation events
 * set ActionCompleted back to true and shift pos, so the buffer only advances as the Animator
 * reaches those events. SetupLevel resets state and teleports the character to its start; it runs
 * from Start, after a fall below the keypad, and after a wrong Enter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Player : MonoBehaviour {

    [Header("Animation Flags")]
    public bool ActionCompleted;
    public bool facingLeft;
    public bool teleporting;
    public bool gravityEnabled;

    [Header("Cutscene")]
    public bool CutsceneProcess;
    public string NextScene;

    /// <summary>
    /// Turning moves insert a copy of their command right after the current index, so the buffer
    /// can grow while it is being replayed.
    /// </summary>
    public List<string> commandBuffer;
    public int CommandPosition;
    [Header("Required Objects")]

    public Text levelIndicator;
    public Camera MainCamera;
    /// <summary>
    /// Its State() drives the camera glitch strength, and the keypad numerics are re-enabled only
    /// when it reads exactly 0.
    /// </summary>
    public TimedLinearIncrementer fadeOutJitter;
    public GameObject ExitDoor;
    public Keypad keypad;
    public AudioSource CorrectAudio;
    public AudioSource WrongAudio;
    public AudioSource CreditAudio;
    public ParticleSystem fromParticles;
    public ParticleSystem toParticles;

    /// <summary>
    /// Target position that Update moves toward; non-teleport moves snap it to the grid first.
    /// </summary>
    private Vector3 pos;
    /// <summary>
    /// Spawn point and origin of the grid used by GridPosition.
    /// </summary>
    private Vector3 startPos;
    private float fallTime;
    /// <summary>
    /// Not assigned in this class, so it stays 0 and falling speed is 500 times fallTime.
    /// </summary>
    private float initalVelocity;
    private float groundLevel;
    private float speed = 50f;
    private float terminalVelocity;
    private bool ExeCommand;

    private bool jumping;

    private BoxCollider2D playerCollider;
    private ContactFilter2D ground;
    /// <summary>
    /// Cell size for both axes, taken from the sprite's width.
    /// </summary>
    private float gridSize;
    private ContactFilter2D teleporterFilter;
    private int level;

    [Header("Command Processing")]
    public string commandChar = string.Empty;

    // Use this for initialization
    void Start () {
        fromParticles.Stop();
        toParticles.Stop();

        ZPlayerPrefs.Initialize(SystemInfo.deviceUniqueIdentifier, "ZPLAYERPREFS_SALT_PLACEHOLDER");
        level = ZPlayerPrefs.GetInt("Current Level", 0);

        // Both filters also include the player layer.
        teleporterFilter.layerMask = LayerMask.GetMask("teleporter","player");
        teleporterFilter.useLayerMask = true;

        ground.layerMask = LayerMask.GetMask("ground", "player");
        ground.useLayerMask = true;

        // Captured before SetupLevel so the first teleport returns to the scene's placed position.
        startPos = transform.position;
        playerCollider = GetComponent<BoxCollider2D>();

        SetupLevel();
    }

    private void SetupLevel()
    {
        keypad.KeypadEnableNumerics(false);

        teleporting = true;
        fadeOutJitter.StartAt(Time.time);
        // Teleports at speed 900 with the sprite hidden; Update shows it again on arrival.
        TeleportPosition(startPos, 900);

        if (levelIndicator) {
            // Two-digit format, so level 3 shows as "03".
            levelIndicator.text = level.ToString("00");
        }

        GetComponent<Animator>().SetBool("Falling", false);
        GetComponent<Animator>().SetBool("Walking", false);
        GetComponent<Animator>().SetBool("PlayerDirectionFlipped", false);
        GetComponent<Animator>().SetBool("Crouching", false);
        GetComponent<Animator>().Play("Idle");

        // A cutscene keeps its preset buffer so the scripted commands replay; otherwise the typed
        // commands are discarded.
        if (!CutsceneProcess)
        {
            commandBuffer.Clear();
            keypad.ClearKeypad();
        }
        else {
            GetComponent<SpriteRenderer>().enabled = true;
        }

        ExeCommand = true;
        facingLeft = false;
        ActionCompleted = true;
        CommandPosition = 0;
        terminalVelocity = 300;
        commandChar = string.Empty;
        gridSize = GetComponent<SpriteRenderer>().bounds.size.x;
    }

    public void TeleportPosition(Vector3 newposition, float moveSpeed)
    {
        teleporting = true;
        GetComponent<SpriteRenderer>().enabled = false;
        pos = newposition;
        speed = moveSpeed;
        fallTime = 0;
    }

    private void FixedUpdate()
    {  
    }

    /// <summary>
    /// Rounds the offset from startPos to whole cells; with gridSize 16 and startPos.x 0, x 23
    /// gives 23/16 ≈ 1.44, which rounds to 1 and returns x 16. z is forced to startPos.z.
    /// </summary>
    private Vector3 GridPosition(Vector3 dynamicPosition)
    {
        Vector3 distance = dynamicPosition - startPos;

        int distanceInGridsX = Mathf.RoundToInt(distance.x / gridSize);
        int distanceInGridsY = Mathf.RoundToInt(distance.y / gridSize);

        return new Vector3(
                (distanceInGridsX * gridSize) + startPos.x,
                (distanceInGridsY * gridSize) + startPos.y,
                startPos.z
            );
    }

    // Update is called once per frame
    void Update () {
         //if position not at destination AND not teleporting
        if (transform.position != pos && !teleporting)
        {
            pos = GridPosition(pos);
            transform.position = Vector3.MoveTowards(transform.position, pos, Time.deltaTime * speed);
        }

        //if teleporting
        if (teleporting)
        {
            //if position is a destination, stop teleporting
            if (transform.position == pos)
            {
                teleporting = false;
                // Restores the normal walking speed after the fast teleport.
                speed = 50;
                GetComponent<SpriteRenderer>().enabled = true;
            }
            else {

                transform.position = Vector3.MoveTowards(transform.position, pos, Time.deltaTime * speed);
            }
            
        }

        // Updates the colliders to the position set this frame before the touching checks below.
        Physics2D.SyncTransforms();

        // A target below the keypad means the character fell out of the level, so the level
        // restarts.
        if (pos.y < keypad.transform.position.y) { SetupLevel(); }

        MainCamera.GetComponent<Kino.AnalogGlitch>().scanLineJitter = fadeOutJitter.State();
        MainCamera.GetComponent<Kino.AnalogGlitch>().horizontalShake = fadeOutJitter.State() / 4;
        MainCamera.GetComponent<Kino.AnalogGlitch>().verticalJump = fadeOutJitter.State();
        MainCamera.GetComponent<Kino.AnalogGlitch>().colorDrift = fadeOutJitter.State()/2;

        if (fadeOutJitter.State() == 0)
        {
            keypad.KeypadEnableNumerics(true);
        }


        if ( jumping ) {
            // The jump ends when the character reaches the raised target height; until then
            // gravity is held off.
            if ( transform.position.y == pos.y ) {
                jumping = false;
            }
        }

        if (playerIsGrounded())
        {
            fallTime = 0;
            GetComponent<Animator>().SetBool("Falling", false);
            if (transform.position.x != pos.x)
            {
                GetComponent<Animator>().SetBool("Walking", true);
            }
            else
            {
                GetComponent<Animator>().SetBool("Walking", false);
            }

            // Reaching Idle on base layer 0 counts as finishing the action even without an
            // animation event.
            if ( GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
                ActionCompleted = true;
            }
        }
        else {
            GetComponent<Animator>().SetBool("Falling",true);

            if (!teleporting && !jumping && gravityEnabled)
            {

                fallTime += Time.deltaTime;
                // Example: after 0.2 s of falling, speed is 100; updates stop once speed reaches
                // 300, so the last value can be slightly above it.
                if (speed < terminalVelocity) { speed = initalVelocity + 500 * fallTime; }

                if (transform.position.y == pos.y)
                {
                    // Falling moves one cell at a time: a new cell is added below only after the
                    // previous one is reached.
                    pos += Vector3.down * gridSize;
                }
            }
            
        }


        // A cutscene ends once every command has run and the last action has finished.
        if (CutsceneProcess && CommandPosition == commandBuffer.Count && ActionCompleted)
        {
            SceneManager.LoadScene(NextScene);
        }

        if (CommandPosition >= commandBuffer.Count)
        {
            ExeCommand = false;
        }
        else
        {
            if (commandBuffer.Count > 0)
            {
                 commandChar = commandBuffer[CommandPosition];
                 ExeCommand = true; 
            }
        }

        if (facingLeft) { GetComponent<SpriteRenderer>().flipX = true; } else { GetComponent<SpriteRenderer>().flipX = false; }

       // Only one command runs per arrival, and only when the previous action has finished.
       if ( (transform.position == pos) && ExeCommand && ActionCompleted && commandChar != string.Empty ) {
            PlayerInputHandler();
            CommandPosition++;
       }

        if (GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            jumping = false;
        }

    }

    bool playerIsGrounded()
    {
        if (playerCollider.IsTouchingLayers(ground.layerMask.value))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Matches commandChar against each known code; at most one branch acts because commandChar
    /// holds a single string.
    /// </summary>
    void PlayerInputHandler()
    {
        ProcessTriggerCommand("Jump","2");
        ProcessTriggerCommand("Wave", "5");

        if ( commandChar == "8" ) {
            // The first "8" starts crouching and, if the player overlaps a teleporter, triggers
            // the first overlapped one; an "8" in the Crouched state stands back up.
            if (!GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Crouching"))
            {
                GetComponent<Animator>().SetBool("Crouching", true);
                if (playerCollider.IsTouchingLayers(teleporterFilter.layerMask.value))
                {
                    Collider2D[] collided = new Collider2D[2];
                    playerCollider.OverlapCollider(teleporterFilter, collided);
                    if (collided[0].gameObject != null)
                    {
                        collided[0].gameObject.GetComponent<TeleporterScript>().Teleport();
                        teleporting = true;
                    }
                }
                ActionCompleted = false;
            }
            if(GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Crouched")){
                GetComponent<Animator>().SetBool("Crouching", false);
                ActionCompleted = false;
            }


        }

        // Horizontal moves are ignored while the Crouching flag is set.
        if(!GetComponent<Animator>().GetBool("Crouching")) {
            if ( commandChar == "4" ) {
                speed = 50;

                if (facingLeft)
                {
                    pos += Vector3.left * gridSize;
                }
                else
                {
                    GetComponent<Animator>().SetTrigger("TurnAround");
                    ActionCompleted = false;
                    // Example: buffer ["4"] at index 0 while facing right becomes ["4","4"]; the
                    // index advances to 1, and after TurnAroundEvent the copy moves one cell left.
                    commandBuffer.Insert(CommandPosition+1,"4");
                }
            }
            if ( commandChar == "6" ) {
                speed = 50;
                if ( !facingLeft ) {
                    pos += Vector3.right * gridSize;
                }
                else {
                    GetComponent<Animator>().SetTrigger("TurnAround");
                    ActionCompleted = false;
                    commandBuffer.Insert(CommandPosition+1, "6");
                }
            }
        }

        ProcessTriggerCommand("ScratchNose", "n");
        ProcessTriggerCommand("HalfTurn", "h");
        ProcessTriggerCommand("WalkIntoScreen", "w");

        if(commandChar == "x") { ExitDoor.GetComponent<FinalDoorExit>().StartDoorAnimation(); }
    }

    /// <summary>
    /// Resets any leftover trigger first, then fires it only if the Animator is not already in the
    /// state of that name.
    /// </summary>
    void ProcessTriggerCommand(string TriggerName,string command)
    {
        if(commandChar == command)
        {
            GetComponent<Animator>().ResetTrigger(TriggerName);
            if (!GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(TriggerName))
            { 
                GetComponent<Animator>().SetTrigger(TriggerName);
                ActionCompleted = false;
            }
        }
    }

    // Animation Events

    public void TurnAroundEvent()
    {
        // Called from the turn animation: flips the facing flag, sprite and Animator flag
        // together, then releases the command gate.
        GetComponent<Animator>().ResetTrigger("TurnAround");
        if ( !facingLeft ) {
            facingLeft = true;
            GetComponent<SpriteRenderer>().flipX = true;
            GetComponent<Animator>().SetBool("PlayerDirectionFlipped", true);
        } else {
            facingLeft = false;
            GetComponent<SpriteRenderer>().flipX = false;
            GetComponent<Animator>().SetBool("PlayerDirectionFlipped", false);
        }
        ActionCompletedEvent();
    }

    public void  ActionCompletedEvent()
    {
        ActionCompleted = true;
    }

    /// <summary>
    /// Called mid-jump: raises the target one cell only when gravity is on, and sets jumping so the
    /// fall logic waits until that height is reached.
    /// </summary>
    public void JumpMoveUpEvent() {
        if ( gravityEnabled ) {
            pos += Vector3.up * gridSize;
        }

        jumping = true;
        speed = 160;
    }


    // On-Screen Button Handlers

    public void KeyPressed(string Command)
    {
        // Appends the command; Update picks it up once CommandPosition reaches it.
        ExeCommand = true;
        commandBuffer.Add(Command);
    }

    public void NextLevel()
    {
        SceneManager.LoadScene("Game");
    }

    public void EnterPressed(string Command)
    {
        keypad.KeypadEnableNumerics(false);
        
        // Standing on the door layer counts as a correct answer; anything else restarts the level.
        if (playerCollider.IsTouchingLayers(LayerMask.GetMask("door")))
        {
            CorrectAudio.Play();
            GetComponent<Animator>().SetTrigger("TurnAround");
            ExitDoor.GetComponent<DoorExit>().StartDoorAnimation();
        }
        else
        {
            SetupLevel();
            WrongAudio.Play();
        }
    }

    /// <summary>
    /// Hides the sprite without changing movement state.
    /// </summary>
    public void DisablePlayerSprite() {
        GetComponent<SpriteRenderer>().enabled = false;
    }
}
