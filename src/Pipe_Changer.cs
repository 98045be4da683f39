/*
 * Four board piece variants built on SPipe, each overriding InitPipe to set color, parameter and
 * movement flags, and adding its own visuals. Pipe_Balloon drifts a three-layer cloud up and down.
 * After random 5 to 15 second pauses, it fades in a dark layer, flashes lightning twice and fades
 * out, repeating; hiding the piece or changing its alpha stops that cycle. Pipe_Blocker's color
 * alone picks its sprite and icon offset and decides whether it moves and falls. Pipe_Bunnyhole
 * mirrors its icon by color and offers hide, fake-hide and use animations. Pipe_ChangeColor
 * switches to a different random color after each turn until its match animation starts, and
 * periodically sweeps a rainbow over itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Pipe_Balloon : SPipe 
{
    private const float MIN_ANIMATION_DELAY = 5.0f;
    private const float MAX_ANIMATION_DELAY = 15.0f;
    /// <summary>
    /// The cloud container's local y drifts between these two ends.
    /// </summary>
    private const float MIN_Y = -0.15f;
    private const float MAX_Y = -0.05f;
    /// <summary>
    /// Seconds per unit of distance rather than a speed: a 0.1 drift takes 1.2 s.
    /// </summary>
    private const float MOVE_SPEED = 12.0f;

    public SpriteRenderer CloudLight;
    public SpriteRenderer CloudDark;
    public SpriteRenderer CloudLightning;
    public GameObject CloudLightObject;
    public GameObject CloudDarkObject;
    public GameObject CloudLightningObject;
    public GameObject CloudContainer;

    private Color _color2;
    private Color _color3;
    /// <summary>
    /// MoveCloud flips this before choosing a target, so the value set in RestartCloud is the
    /// opposite of the first leg's direction.
    /// </summary>
    private float _direction = 1f;

    private Color _alpha1 = Color.white;
    private Color _alpha0 = new Color(1f, 1f, 1f, 0f);    

    public override void InitPipe(int parameter, int color, bool onstart = false) 
	{
        AColor = color;
        // Light layer visible, dark and lightning layers hidden.
        ChangeAlphaForce(1f);
        _isMovable = true;
        _isFallFromBoard = false;
        _isFallFromBoardUp = true;
        _fallToHoles = false;
        _fallToHolesUp = true;
        Param = parameter;

        RestartCloud();
    }

    private void RestartCloud()
    {
        // A random start height inside the drift range keeps neighbouring balloons out of phase.
        CloudContainer.transform.localPosition = new Vector3(0f, Random.Range(MIN_Y, MAX_Y), 0f);

        _direction = 1f;
        if (Random.Range(0f, 100f) <= 50f)
            _direction = -1f;

        MoveCloud();

        // Clears storm tweens and any pending delayed start left from earlier use of this piece.
        LeanTween.cancel(CloudLightObject);
        LeanTween.cancel(CloudDarkObject);
        LeanTween.cancel(CloudLightningObject);

        CloudLight.color = _alpha1;
        CloudDark.color = _alpha0;
        CloudLightning.color = _alpha0;

        PlayCloudAnimationDelayed();
    }

    private void PlayCloudAnimationDelayed()
    {
        // Registered on CloudLightObject, so cancelling that object's tweens also removes this
        // pending start.
        LeanTween.delayedCall(CloudLightObject, GetRandomTimeToCloudAnimation(), () =>
        {
            StartCoroutine("CloudAnimationCoroutine");
        });
    }

    /// <summary>
    /// Timeline: dark fades in over 0 to 2 s, lightning flashes on at 2.0 s and 2.4 s and off at
    /// 2.2 s and 2.6 s, then dark fades out over 2.8 to 4.8 s. Each tween writes a shared color
    /// field that no other running tween is using at that moment.
    /// </summary>
    private IEnumerator CloudAnimationCoroutine()
    {
        _color = _alpha0;
        LeanTween.value(CloudDarkObject, 0f, 1f, 2f).setOnUpdate((float val) =>
        {
            _color.a = val;
            CloudDark.color = _color;
        });
        yield return new WaitForSeconds(2f);

        _color2 = _alpha0;
        LeanTween.value(CloudLightningObject, 0f, 1f, 0.1f).setOnUpdate((float val) =>
        {
            _color2.a = val;
            CloudLightning.color = _color2;
        });
        yield return new WaitForSeconds(0.2f);

        _color3 = _alpha1;
        LeanTween.value(CloudLightningObject, 1f, 0f, 0.1f).setOnUpdate((float val) =>
        {
            _color3.a = val;
            CloudLightning.color = _color3;
        });
        yield return new WaitForSeconds(0.2f);

        _color = _alpha0;
        LeanTween.value(CloudLightningObject, 0f, 1f, 0.1f).setOnUpdate((float val) =>
        {
            _color.a = val;
            CloudLightning.color = _color;
        });
        yield return new WaitForSeconds(0.2f);

        _color2 = _alpha1;
        LeanTween.value(CloudLightningObject, 1f, 0f, 0.1f).setOnUpdate((float val) =>
        {
            _color2.a = val;
            CloudLightning.color = _color2;
        });
        yield return new WaitForSeconds(0.2f);

        _color3 = _alpha1;
        LeanTween.value(CloudDarkObject, 1f, 0f, 2f).setOnUpdate((float val) =>
        {
            _color3.a = val;
            CloudDark.color = _color3;
        });
        yield return new WaitForSeconds(2f);

        // Loops by scheduling another random pause, not by repeating inside the coroutine.
        PlayCloudAnimationDelayed();
    }

    protected override void OnPipeHided()
    {
        StopCoroutine("CloudAnimationCoroutine");

        LeanTween.cancel(CloudLightObject);
        LeanTween.cancel(CloudDarkObject);
        LeanTween.cancel(CloudLightningObject);

        // The drift restarts itself only from its own completion callback, so cancelling
        // CloudContainer ends the back-and-forth.
        LeanTween.cancel(CloudContainer);
    }

    private float GetRandomTimeToCloudAnimation()
    {
        return Random.Range(MIN_ANIMATION_DELAY, MAX_ANIMATION_DELAY);
    }

    /// <summary>
    /// Shows the light layer at the given alpha and hides the dark and lightning layers.
    /// </summary>
    protected override void ChangeAlphaForce(float alpha)
    {
        CloudLight.color = new Color(1f, 1f, 1f, alpha);
        CloudDark.color = _alpha0;
        CloudLightning.color = _alpha0;
    }

    /// <summary>
    /// Stops the storm, then fades layers from each renderer's current alpha to the target.
    /// </summary>
    protected override void ChangeAlpha(float from, float to, float atime)
    {
        StopCoroutine("CloudAnimationCoroutine");

        LeanTween.cancel(CloudLightObject);
        LeanTween.cancel(CloudDarkObject);
        LeanTween.cancel(CloudLightningObject);

        _color = _alpha1;
        _color.a = CloudLight.color.a;
        LeanTween.value(CloudLightObject, CloudLight.color.a, to, atime).setOnUpdate((float val) =>
        {
            _color.a = val;
            CloudLight.color = _color;
        });

        // Fading to fully opaque changes only the light layer, so dark and lightning stay hidden;
        // any other target fades all three. Example: to 0 fades everything out.
        if (to != 1f)
        {
            _color2 = _alpha1;
            _color2.a = CloudDark.color.a;
            LeanTween.value(CloudDarkObject, CloudDark.color.a, to, atime).setOnUpdate((float val) =>
            {
                _color2.a = val;
                CloudDark.color = _color2;
            });

            _color3 = _alpha1;
            _color3.a = CloudLightning.color.a;
            LeanTween.value(CloudLightningObject, CloudLightning.color.a, to, atime).setOnUpdate((float val) =>
            {
                _color3.a = val;
                CloudLightning.color = _color3;
            });
        }
    }

    private void MoveCloud()
    {
        LeanTween.cancel(CloudContainer);
        // Flip first, then pick the end: direction 1 heads to MAX_Y, and -1 heads to MIN_Y.
        _direction *= -1f;

        float targetY = MIN_Y;
        if (_direction == 1)
            targetY = MAX_Y;

        // Duration scales with the remaining distance: from -0.15 to -0.05 takes 0.1 × 12 = 1.2 s.
        float time = Mathf.Abs(CloudContainer.transform.localPosition.y - targetY) * MOVE_SPEED;
        // Completion calls MoveCloud again, so the drift continues until CloudContainer's tweens
        // are cancelled.
        LeanTween.moveLocalY(CloudContainer, targetY, time).setEase(LeanTweenType.easeInOutSine).setOnComplete(()=>
        {
            MoveCloud();
        });
    }

    /// <summary>
    /// Moves the balloon from the cell below into its own cell while fading it in over
    /// Consts.PIPES_FALL_TIME.
    /// </summary>
    public void AddCloudfromBottomAnimation()
    {
        Vector3 newv = Vector3.zero;
        // The ref vector receives the position for cell (X, Y), the destination; the next call
        // gets the cell below as the start.
        GameBoard.PipePos(ref newv, X, Y);

        Vector3 PrevVect = Vector3.zero;
        GameBoard.PipePos(ref PrevVect, X, Y - 1);

        transform.position = PrevVect;

        // Cancels tweens on the balloon root only; ChangeAlpha below cancels the layer tweens.
        LeanTween.cancel(gameObject);
        ChangeAlphaForce(0f);
        ChangeAlpha(0f, 1f, Consts.PIPES_FALL_TIME);

        // ChangeAlpha just cancelled the storm cycle, so a new delayed start is queued.
        LeanTween.delayedCall(CloudLightObject, GetRandomTimeToCloudAnimation(), () =>
        {
            StartCoroutine("CloudAnimationCoroutine");
        });

        LeanTween.move(gameObject, newv, Consts.PIPES_FALL_TIME);
    }
}

/// <summary>
/// Blocker whose color index selects its sprite, its icon offset and whether it can move or fall.
/// </summary>
public class Pipe_Blocker : SPipe
{
    public List<Sprite> Sprites;
    public List<Vector2> DXYs;

    public SpriteRenderer Icon;
    public override void InitPipe(int parameter, int color, bool onstart = false)
    {
        AColor = color;
        ChangeAlphaForce(1.0f);
        Icon.sprite = Sprites[AColor];
        // Colors 0 to 2 are movable and fall off the board, only 1 and 2 fall into holes, and
        // higher colors stay put. Sprites and DXYs need an entry for each color used.
        _isMovable = AColor <= 2;
        _isFallFromBoard = _isMovable;
        _fallToHoles = (AColor == 1) || (AColor == 2);
        Icon.transform.localPosition = DXYs[AColor];
        Param = parameter;
    }
}

public class Pipe_Bunnyhole : SPipe
{
    public SpriteRenderer Icon;
    public GameObject ExplodeEffect;

    /// <summary>
    /// InitPipe sets only x; its sign mirrors the icon.
    /// </summary>
    Vector3 _iconMaxScale = Vector3.one;

    public override void InitPipe(int parameter, int color, bool onstart = false)
    {
        AColor = color;
        _isMovable = false;
        Param = parameter;

        // Color 0 keeps the icon unmirrored; every other color flips it horizontally.
        if ((AColor - 1) == -1)
            _iconMaxScale.x = 1f;
        else
            _iconMaxScale.x = -1f;

        Icon.transform.localScale = _iconMaxScale;
        Icon.color = Color.white;
    }

    // INIT FAKE PIPE

    public void InitFakePipe()
    {
        transform.localScale = _minScale;
    }

    public void PlayHideAnimationAlpha()
    {
        // Drops earlier tweens on this object so they do not run alongside the fade.
        LeanTween.cancel(gameObject);
        CreateBoomParticle();
        LeanTween.value(gameObject, 1f, 0f, 0.25f)
            .setOnUpdate((float val) => 
            {
                // Only the alpha changes, so the icon takes the RGB of _color as it fades over
                // 0.25 s before the object is deactivated.
                _color.a = val;
                Icon.color = _color;
            })
            .setOnComplete(() =>
            {
                gameObject.SetActive(false);
            });
    }

    public void PlayFakeHideAddAnimation(float delay)
    {
        // After the delay, shrinks to zero, then grows back to _maxScale with an overshoot ease.
        LeanTween.delayedCall(gameObject, delay, () =>
        {
            LeanTween.cancel(gameObject);
            LeanTween.scale(gameObject, new Vector3(0f, 0f, 1f), Consts.PIPES_HIDE_TIME)
                .setOnComplete(()=>
                {
                    LeanTween.scale(gameObject, _maxScale, Consts.PIPES_HIDE_TIME)
                        .setEase(LeanTweenType.easeOutBack);
                });
        });
    }
    public void CreateBoomParticle()
    {
        // Spawned under the same parent at this piece's position and destroyed after 3 seconds.
        GameObject eff = Instantiate(ExplodeEffect, gameObject.transform.parent)as GameObject;
        eff.transform.position = gameObject.transform.position;
        Destroy(eff, 3.0f);
    }
    public void PlayUseAnimationIn()
    {
        // Not tied to this object, so LeanTween.cancel(gameObject) does not stop it.
        LeanTween.delayedCall(0.35f, () =>
            {
                PlayHideAnimationAlpha();
            });
    }
    public void PlayUseAnimationOut()
    {
        LeanTween.delayedCall(0.35f, () =>
        {
            PlayHideAnimation();
        });
    }
}
/// <summary>
/// Colored piece that changes color after each turn and periodically shows a rainbow sweep.
/// </summary>
public class Pipe_ChangeColor : Pipe_Colored
{
    public SpriteRenderer Rainbow;
    public SpriteRenderer ChipGlow;
    public Sprite[] ColoredSprites;
    public Sprite[] GlowSprites;

    /// <summary>
    /// Set once the match animation starts. It blocks color changes from new turns and from
    /// ChangeColorCo runs already waiting.
    /// </summary>
    bool _destroying;

    public override void InitPipe(int parameter, int color, bool onstart = false)
    {
        base.InitPipe(parameter, color, onstart);
        _destroying = false;

        // Each InitPipe adds one handler and each OnPipeHided removes one.
        EventManager.OnTurnWasMadeEvent += OnTurnWasMade;
        SetRandomColor();

        SetRainbowAlpha(0);
        float delay = Random.Range(0f, 2f);
        // The first rainbow appears after 1 to 3 s, then one every 3 to 5 s, using the same random
        // offset for both.
        InvokeRepeating("ShowRainbow", 1 + delay, 3 + delay);

        // Glow alpha ping-pongs between 0 and 1 each second, registered on the rainbow object.
        LeanTween.value(Rainbow.gameObject, 0.0f, 1f, 1)
            .setOnUpdate((float a) =>
            {
                Color col = ChipGlow.color;
                col.a = a;
                ChipGlow.color = col;
            })
            .setLoopPingPong();
    }
    public override void PlayMatchAnimation()
    {
        base.PlayMatchAnimation();
        CancelInvoke("ShowRainbow");
        _destroying = true;
    }

    protected override void OnPipeHided()
    {
        EventManager.OnTurnWasMadeEvent -= OnTurnWasMade;
    }

    private void OnTurnWasMade(EventData e)
    {
        if (!_destroying)
            ChangeColor();
    }

    private void ChangeColor()
    {
        StartCoroutine(ChangeColorCo());
    }

    IEnumerator ChangeColorCo()
    {
        // The effect spawns at 0.5 s and the color switches at 0.8 s. _destroying is checked again
        // because a match can start during the wait.
        yield return new WaitForSeconds(0.5f);
        if (ExplodeEffect!=null)
        {
            GameObject eff = Instantiate(ExplodeEffect, this.gameObject.transform.parent) as GameObject;
            eff.transform.position = this.gameObject.transform.position;
            Destroy(eff, 3.0f);
        }
        yield return new WaitForSeconds(0.3f);
        if (!_destroying)
            SetRandomColor();
    }

    private void SetRandomColor()
    {
        int t = AColor;
        // Redraws until the color differs from the current one, so a change always happens. The
        // int Range excludes 4, so results are 0 to 3. Example: current 2 yields 0, 1 or 3.
        for (; t == AColor; )
        {
            t = Random.Range(0, 4);
        }
        AColor = t;
        // ColoredSprites and GlowSprites need at least four entries.
        Body.GetComponent<SpriteRenderer>().sprite = ColoredSprites[AColor];
        ChipGlow.sprite = GlowSprites[AColor];
    }

    private void SetRainbowAlpha(float a)
    {
        Color col = Rainbow.color;
        col.a = a;
        Rainbow.color = col;

    }

    private void ShowRainbow()
    {
        StartCoroutine(ShowRainbowCo());
    }

    /// <summary>
    /// One sweep lasting about 1 s: the rainbow grows from half to full scale, rotates from -90 to
    /// 90 degrees and fades in over 0.25 s. At 0.7 s it fades out over about 0.33 s, ending near
    /// 1.03 s.
    /// </summary>
    IEnumerator ShowRainbowCo()
    {
        float speed = 1f;
        Rainbow.transform.localScale = Vector3.one / 2f;
        LeanTween.scale(Rainbow.gameObject, Vector3.one * 1f, speed);
        LeanTween.value(Rainbow.gameObject, 0f, 1f, speed / 4)
            .setOnUpdate((float a) =>
            {
                SetRainbowAlpha(a);
            });
        Rainbow.transform.eulerAngles = new Vector3(0,0,-90);
        LeanTween.value(Rainbow.gameObject, -90, 90, speed)
            .setOnUpdate((float z) =>
            {
                Rainbow.transform.eulerAngles = new Vector3(0, 0, z);
            });

        yield return new WaitForSeconds(speed * 0.7f);
        LeanTween.value(Rainbow.gameObject, 1f, 0f, speed / 3)
            .setOnUpdate((float a) =>
            {
                SetRainbowAlpha(a);
            });
    }
}
