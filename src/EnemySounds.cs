/*
 * Stores MasterAudio sound group names for enemy and boss events on a GameObject, assigned in the
 * Unity inspector. Each public string carries MasterAudio's SoundGroup attribute, so the inspector
 * offers a picker of existing group names rather than free text. The class has no methods and
 * plays nothing itself; playback depends on other code reading these fields.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class EnemySounds : MonoBehaviour
{
    /// <summary>
    /// The attribute changes only how the inspector edits the field; at runtime each field is a
    /// plain string, which has to match an existing group name to play anything.
    /// </summary>
    [SoundGroup]
    public string damageSound;
    [SoundGroup]
    public string deathSound;
    [SoundGroup]
    public string spawnSound;
    [SoundGroup]
    public string dashSound;
    [SoundGroup]
    public string alertSound;
    [SoundGroup]
    public string alertSound2;
    [SoundGroup]
    public string shieldHitSound;
    [SoundGroup]
    public string fireProjSound;
    [SoundGroup]
    public string fireProjSound2;
    [SoundGroup]
    public string jumpSound;
    [SoundGroup]
    public string landSound;
    [SoundGroup]
    public string slimeMoveSound;
    [SoundGroup]
    public string gargMoveSound;
    [SoundGroup]
    public string gargSwoopSound;
    [SoundGroup]
    public string ghostAmbientSound;
    [SoundGroup]
    public string teleportOutSound;
    [SoundGroup]
    public string teleportInSound;
    [SoundGroup]
    public string bossAlarmSound;
    [SoundGroup]
    public string bossDropSound;
    [SoundGroup]
    public string bossTeleportInSound;
    [SoundGroup]
    public string bossTeleportOutSound;
    [SoundGroup]
    public string bossTeleportSweet;
    [SoundGroup]
    public string bossTeleportSweet2;
    [SoundGroup]
    public string subSpawnSound;
    [SoundGroup]
    public string warnSound;
    [SoundGroup]
    public string bossLandSound;
    [SoundGroup]
    public string bossExplodeSound;
    [SoundGroup]
    public string bossKnightThudSound;
    [SoundGroup]
    public string bossKnightDizzySound;
    [SoundGroup]
    public string bossKnightVoice;
    [SoundGroup]
    public string bossLichFireSound;
    [SoundGroup]
    public string bossLichFireballWarn;
    [SoundGroup]
    public string bossLichVoice;
    [SoundGroup]
    public string typewriterSound;
    [SoundGroup]
    public string bossAnnounceSound;
    [SoundGroup]
    public string bossDash1;
    [SoundGroup]
    public string bossDash2;
    [SoundGroup]
    public string finalAlarm;

}
