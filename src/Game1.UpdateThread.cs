/*
 * Runs the game's update loop on its own thread and passes each frame's results on through one
 * slot of m_DataQueue. Each pass takes one of three paths: a fade while the menu loads, a frozen
 * state for pause and tutorials, or a full pass. A full pass updates either gameplay or the menu,
 * then builds the camera, two shadow light cameras and near, left and right culling planes, and
 * writes them into the current slot. The slot index m_DataQueueUpdate is shared under
 * m_UpdateMutex. A slot is filled only while its status is DATA_QUEUE_EMPTY, is then marked
 * DATA_QUEUE_UPDATING, and becomes DATA_QUEUE_FULL once its tree, grass and terrain flags all read
 * true. The loop ends when m_UpdateStarted clears or m_GameExit or m_GuideActive is set.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using input = fenvoTo.engine.input;
using render = fenvoTo.engine.render;
using level = fenvoTo.engine.level;
using math = fenvoTo.engine.math;

namespace fenvoTo
{
   ////////////////////////////////////////////////////////////////////////////////////////////////////
   /// <summary>   main game class. </summary>
   ////////////////////////////////////////////////////////////////////////////////////////////////////
   public partial class Game1 : Microsoft.Xna.Framework.Game
   {
      ////////////////////////////////////////////////////////////////////////////////////////////////////
      /// <summary>   Updates the thread. </summary>
      ////////////////////////////////////////////////////////////////////////////////////////////////////
      public void UpdateThread()
      {
         // Pins this thread to hardware thread index 5 before any work is done.
         Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });
         // Raised once, after the affinity call and before the first pass of the loop.
         m_MutexIsSet=true;
         // All three conditions are checked only at the top of each pass, so a pass that has
         // started always runs to its end or to a continue.
         while (m_UpdateStarted && !m_GameExit && !m_GuideActive) // game loop
         {
            // Both matrices stay identity unless the gameplay map block below overwrites them, so
            // menu passes write identity map and marker matrices into the slot.
            Matrix iMapMatrix=Matrix.Identity;
            Matrix iMarkerMatrix=Matrix.Identity;
            // While the menu loads, nothing else in the pass runs: no audio, no objects and no
            // data queue writes.
            if (m_InMenuLoad)
            {
               // The fade only starts once terrain is initialized and a controller is set; until
               // then the pass does nothing and loops again at once.
               if (TerrianInitalized && input.input.m_ControllerSet)
               {
                  // With m_GameTime at 16, the fade drops by 0.08 each pass, so it goes from 1.0
                  // to zero in about 13 passes.
                  m_FadeScalar-=m_GameTime*0.005f;
                  // One step a frame: waits out the frame time that the step took off.
                  Thread.Sleep((int)m_GameTime);
               }
               // The check sits outside the inner if, but the fade can only reach zero through the
               // step above.
               if (m_FadeScalar<=0.0f)
               {
                  m_InMenuLoad=false;
               }
            }
            else
            {
               // While frozen, a pass without O or jump restarts the loop at once, so no objects
               // update and no new slot is written.
               if (m_FreezeRender)
               {
                  if (Input.IsKeyDown(Keys.O) || input.input.GetJump())
                  {
                     // Jump is cleared here so the same press does not also count as a jump once
                     // play resumes.
                     m_FreezeRender=false;
                     input.input.SetJump(false);
                     // Resumes the same five audio categories that the freeze below paused.
                     AudioCategory vCat=m_AmbientEngine.GetCategory("huey");
                     vCat.Resume();
                     vCat=m_AmbientEngine.GetCategory("Music");
                     vCat.Resume();
                     vCat=m_AmbientEngine.GetCategory("Combat");
                     vCat.Resume();
                     vCat=m_AmbientEngine.GetCategory("Roam");
                     vCat.Resume();
                     vCat=m_AmbientEngine.GetCategory("RPG");
                     vCat.Resume();
                     // Only the first tutorial in this chain that is in TUTORIAL_DRAW is closed.
                     // If a later one is also in TUTORIAL_DRAW, the next pass freezes again at
                     // once because of the check below, so tutorials are shown one per unfreeze.
                     if (m_GrenadeTutorial==TUTORIAL_DRAW)
                     {
                        m_GrenadeTutorial=TUTORIAL_DONE;
                     }
                     else if (m_HitTutorial==TUTORIAL_DRAW)
                     {
                        m_HitTutorial=TUTORIAL_DONE;
                     }
                     else if (m_KillTutorial==TUTORIAL_DRAW)
                     {
                        m_KillTutorial=TUTORIAL_DONE;
                     }
                     else if (m_RPGTutorial==TUTORIAL_DRAW)
                     {
                        m_RPGTutorial=TUTORIAL_DONE;
                     }
                     else if (m_PilotTutorial == TUTORIAL_DRAW)
                     {
                        m_PilotTutorial=TUTORIAL_DONE;
                     }
                     else if (m_GetRPGTutorial == TUTORIAL_DRAW)
                     {
                        m_GetRPGTutorial=TUTORIAL_DONE;
                     }
                     else if (m_AimAssistTutorial == TUTORIAL_DRAW)
                     {
                        m_AimAssistTutorial=TUTORIAL_DONE;
                     }
                  }
                  else
                  {
                     continue;
                  }
               }
               else if (Input.IsKeyDown(Keys.P) || m_HitTutorial==TUTORIAL_DRAW || m_GrenadeTutorial==TUTORIAL_DRAW || m_KillTutorial==TUTORIAL_DRAW || m_RPGTutorial==TUTORIAL_DRAW || m_PilotTutorial==TUTORIAL_DRAW || m_GetRPGTutorial==TUTORIAL_DRAW || m_AimAssistTutorial==TUTORIAL_DRAW)
               {
                  m_FreezeRender=true;
                  AudioCategory vCat=m_AmbientEngine.GetCategory("huey");
                  vCat.Pause();
                  vCat=m_AmbientEngine.GetCategory("Music");
                  vCat.Pause();
                  vCat=m_AmbientEngine.GetCategory("Combat");
                  vCat.Pause();
                  vCat=m_AmbientEngine.GetCategory("Roam");
                  vCat.Pause();
                  vCat=m_AmbientEngine.GetCategory("RPG");
                  vCat.Pause();
               }
               // Counts every pass that gets past the freeze, including passes that then wait on
               // the data queue below.
               m_fpsUpdateCount++;
               // Runs before the queue check, so the grass grid advances even on passes that only
               // wait for a free slot.
               Grass.UpdateGrid(m_GameTime);
               m_UpdateMutex.WaitOne();
               // A slot is finished only when it was handed over as DATA_QUEUE_UPDATING and all
               // three of its consumer flags read true; terrain must also be initialized. Only
               // then is the slot marked full and the index moved on.
               if (m_DataQueue[m_DataQueueUpdate].status == DATA_QUEUE_UPDATING &&
                  m_DataQueue[m_DataQueueUpdate].treeUpdate &&
                  m_DataQueue[m_DataQueueUpdate].grassUpdate &&
                  TerrianInitalized && m_DataQueue[m_DataQueueUpdate].terrainUpdate)
               {
                  m_DataQueue[m_DataQueueUpdate].status=DATA_QUEUE_FULL;
                  // The index wraps to zero at MAX_DATA_QUEUE, so the slots are reused as a ring.
                  m_DataQueueUpdate++;
                  if (m_DataQueueUpdate>=MAX_DATA_QUEUE)
                  {
                     m_DataQueueUpdate=0;
                  }
               }
               // Checked after the index may have moved. The loop writes only into an empty slot,
               // so it waits here while the current slot is still being used or the next one has
               // not been freed.
               if (m_DataQueue[m_DataQueueUpdate].status != DATA_QUEUE_EMPTY)
               {
                  // The mutex is released on both paths so no pass keeps it held into the next.
                  m_UpdateMutex.ReleaseMutex();
                  continue;
               }
               m_UpdateMutex.ReleaseMutex();
               // IsKeyDown reports a held key, so holding Y flips SetFly on every pass and also
               // moves the light by 400 in X on each pass below.
               if (Input.IsKeyDown(Keys.Y))
               {
                  FPS.SetFly=!FPS.SetFly;
               }
               if (Input.IsKeyDown(Keys.M))
               {
                  render.helicopter.m_TargetIndex=7;
                  render.helicopter.m_InFlight=true;
               }
               if (Input.IsKeyDown(Keys.Y))
               {
                  // The light keys move m_LightPos by 400 in X and Z and by 100 in Y on each pass
                  // while held.
                  m_LightPos.X+=400.0f;
               }
               if (Input.IsKeyDown(Keys.H))
               {
                  m_LightPos.X-=400.0f;
               }
               if (Input.IsKeyDown(Keys.U))
               {
                  m_LightPos.Y+=100.0f;
               }
               if (Input.IsKeyDown(Keys.J))
               {
                  m_LightPos.Y-=100.0f;
               }
               if (Input.IsKeyDown(Keys.I))
               {
                  m_LightPos.Z+=400.0f;
               }
               if (Input.IsKeyDown(Keys.K))
               {
                  m_LightPos.Z-=400.0f;
               }
               if (Input.IsKeyDown(Keys.T))
               {
                  // T puts the light straight above the origin at a height of 4000.
                  m_LightPos=new Vector4(0.0f,4000.0f,0.0f, 1.0f);
               }
               // m_LightPos is a Vector4, so Normalize includes W. After T, the length is
               // sqrt(4000²+1), which gives roughly (0, 1, 0, 0.00025). Only X, Y and Z are used
               // later.
               m_LightDir=m_LightPos;
               m_LightDir.Normalize();

               // Gameplay branch; the menu branch further down handles m_InMenu set.
               if (m_InMenu==false)
               {
                  // Menu music fades out at 0.0001 per unit of m_GameTime once the player is off
                  // the helicopter. From 1.0 at 16 per pass, that takes about 625 passes, and the
                  // cue is then stopped.
                  if (Huey.m_AttachedToHuey==false && isPlaying==true)
                  {
                     m_MenuMusicVolume-=m_GameTime*0.0001f;
                     if (m_MenuMusicVolume > 0)
                     {
                        AudioCategory vCat=m_AmbientEngine.GetCategory("Music");
                        vCat.SetVolume(m_MenuMusicVolume);
                     }
                     else
                     {
                        isPlaying=false;
                        m_MenuMusic.Stop(AudioStopOptions.Immediate);
                     }
                  }
                  else if (Huey.m_AttachedToHuey)
                  {
                     // Skipping sets m_IntroIsPlaying before the block below, so the stopped intro
                     // is not started again.
                     if (input.input.GetUse())
                     {
                        m_IntroIsPlaying=true;
                        m_Intro.Stop(AudioStopOptions.Immediate);
                        Huey.SkipIntro=true;
                     }
                     // The intro starts or resumes once per playback; m_IntroIsPlaying blocks
                     // further Play or Resume calls until the menu branch pauses the intro and
                     // clears the flag.
                     if (m_IntroIsPlaying==false)
                     {
                        if (m_Intro.IsPaused)
                        {
                           m_IntroIsPlaying=true;
                           m_Intro.Resume();
                        }
                        else if (m_Intro.IsPrepared)
                        {
                           m_IntroIsPlaying=true;
                           m_Intro.Play();
                        }
                     }
                     // While aboard the helicopter, menu music is lowered only until it reaches
                     // 65% of m_MusicVolumeMax, so it keeps playing under the intro.
                     if (m_MenuMusicVolume > (0.65f * m_MusicVolumeMax))
                     {
                        m_MenuMusicVolume-=m_GameTime*0.0001f;
                        AudioCategory vCat=m_AmbientEngine.GetCategory("Music");
                        vCat.SetVolume(m_MenuMusicVolume);
                     }
                  }
                  // Copies the shared flags into locals once, so the music choice below uses one
                  // consistent set of values for the whole pass.
                  bool iInMineField=input.fps.m_InMineField;
                  bool iInRender=level.farmers.m_InRender;
                  bool iInCombat=level.farmers.m_InCombat;
                  // On route 3 the combat music is chosen whatever the combat flag says.
                  if (render.helicopter.m_CurrentRoute==render.helicopter.m_Route3)
                  {
                     iInCombat=true;
                  }
                  // Layered music starts only after the menu music has stopped. The branches take
                  // priority in order: minefield first, then roam when neither in render nor in
                  // combat, then combat. When in render but not in combat, no branch runs and all
                  // volumes are left as they are.
                  if (isPlaying==false)
                  {
                     if (iInMineField)
                     {
                        // The limit is checked before the increase, so the volume can end up to
                        // one step above m_MusicVolumeMax. The cue is fetched and played on the
                        // first step only, and only once the wave bank is prepared.
                        if (m_MineMusicVolume < m_MusicVolumeMax && m_MusicWaveBank.IsPrepared)
                        {
                           m_MineMusicVolume+=m_GameTime*0.0001f;
                           if (m_MineIsPlaying==false)
                           {
                              m_MineIsPlaying=true;
                              m_MineMusic=m_AmbientSoundBank.GetCue("minefield");
                              m_MineMusic.Play();
                           }
                           AudioCategory vCat=m_AmbientEngine.GetCategory("MineField");
                           // Volumes can step below zero, so every SetVolume call clamps its value
                           // at zero.
                           vCat.SetVolume(m_MineMusicVolume > 0.0f ? m_MineMusicVolume : 0.0f);
                        }
                        if (m_RoamMusicVolume > 0)
                        {
                           // Music that is not chosen fades out five times faster (0.0005) than
                           // minefield and roam music fade in (0.0001).
                           m_RoamMusicVolume-=m_GameTime*0.0005f;
                           AudioCategory vCat=m_AmbientEngine.GetCategory("InSight");
                           vCat.SetVolume(m_RoamMusicVolume > 0.0f ? m_RoamMusicVolume : 0.0f);
                        }

                        if (m_InCombatMusicVolume > 0)
                        {
                           m_InCombatMusicVolume-=m_GameTime*0.0005f;
                           AudioCategory vCat=m_AmbientEngine.GetCategory("Combat");
                           vCat.SetVolume(m_InCombatMusicVolume > 0.0f ? m_InCombatMusicVolume : 0.0f);
                        }
                        else
                        {
                           // The cue is stopped only once its volume is at or below zero, so the
                           // fade-out is heard before playback ends.
                           if (m_InCombatIsPlaying)
                           {
                              m_InCombatIsPlaying=false;
                              m_InCombatMusic.Stop(AudioStopOptions.Immediate);
                           }
                        }
                     }
                     else if (iInRender == false && iInCombat == false)
                     {
                        if (m_RoamMusicVolume < m_MusicVolumeMax && m_MusicWaveBank.IsPrepared)
                        {
                           m_RoamMusicVolume+=m_GameTime*0.0001f;
                           if (m_RoamIsPlaying==false)
                           {
                              m_RoamIsPlaying=true;
                              m_RoamMusic=m_AmbientSoundBank.GetCue("insight");
                              m_RoamMusic.Play();
                           }
                           AudioCategory vCat=m_AmbientEngine.GetCategory("InSight");
                           vCat.SetVolume(m_RoamMusicVolume > 0.0f ? m_RoamMusicVolume : 0.0f);
                        }

                        if (m_MineMusicVolume > 0)
                        {
                           m_MineMusicVolume-=m_GameTime*0.0005f;
                           AudioCategory vCat=m_AmbientEngine.GetCategory("MineField");
                           vCat.SetVolume(m_MineMusicVolume > 0.0f ? m_MineMusicVolume : 0.0f);
                        }
                        else
                        {
                           if (m_MineIsPlaying)
                           {
                              m_MineIsPlaying=false;
                              m_MineMusic.Stop(AudioStopOptions.Immediate);
                           }
                        }
                        if (m_InCombatMusicVolume > 0)
                        {
                           m_InCombatMusicVolume-=m_GameTime*0.0005f;
                           AudioCategory vCat=m_AmbientEngine.GetCategory("Combat");
                           vCat.SetVolume(m_InCombatMusicVolume > 0.0f ? m_InCombatMusicVolume : 0.0f);
                        }
                        else
                        {
                           if (m_InCombatIsPlaying)
                           {
                              m_InCombatIsPlaying=false;
                              m_InCombatMusic.Stop(AudioStopOptions.Immediate);
                           }
                        }
                     }
                     else if (iInCombat)
                     {
                        if (m_InCombatMusicVolume < m_MusicVolumeMax && m_MusicWaveBank.IsPrepared)
                        {
                           // Combat music fades in at the faster 0.0005 rate, the same rate the
                           // other layers fade out.
                           m_InCombatMusicVolume+=m_GameTime*0.0005f;
                           if (m_InCombatIsPlaying==false)
                           {
                              m_InCombatIsPlaying=true;
                              m_InCombatMusic=m_AmbientSoundBank.GetCue("combat");
                              m_InCombatMusic.Play();
                           }
                           AudioCategory vCat=m_AmbientEngine.GetCategory("Combat");
                           vCat.SetVolume(m_InCombatMusicVolume > 0.0f ? m_InCombatMusicVolume : 0.0f);
                        }

                        if (m_MineMusicVolume > 0)
                        {
                           m_MineMusicVolume-=m_GameTime*0.0005f;
                           AudioCategory vCat=m_AmbientEngine.GetCategory("MineField");
                           vCat.SetVolume(m_MineMusicVolume > 0.0f ? m_MineMusicVolume : 0.0f);
                        }
                        else
                        {
                           if (m_MineIsPlaying)
                           {
                              m_MineIsPlaying=false;
                              m_MineMusic.Stop(AudioStopOptions.Immediate);
                           }
                        }
                        if (m_RoamMusicVolume > 0)
                        {
                           m_RoamMusicVolume-=m_GameTime*0.0005f;
                           AudioCategory vCat=m_AmbientEngine.GetCategory("InSight");
                           vCat.SetVolume(m_RoamMusicVolume > 0.0f ? m_RoamMusicVolume : 0.0f);
                        }
                        else
                        {
                           if (m_RoamIsPlaying)
                           {
                              m_RoamIsPlaying=false;
                              m_RoamMusic.Stop(AudioStopOptions.Immediate);
                           }
                        }
                     }
                  }
                  // m_MenuOpening latches the request, so the fade-out keeps going even if
                  // m_MenuOpen clears before the fade finishes.
                  if (input.input.m_MenuOpen)
                  {
                     m_MenuOpening=true;
                  }
                  if (input.input.m_MenuOpen || m_MenuOpening)
                  {
                     m_FadeScalar-=m_GameTime*0.005f;

                     // When the fade passes zero, the menu is entered and the camera is saved. The
                     // menu branch later restores this camera, because menu passes overwrite the
                     // FPS camera with a fixed view.
                     if (m_FadeScalar < 0.0f)
                     {
                        m_FadeScalar=0.0f;
                        m_InMenu=true;
                        m_MenuOpening=false;
                        m_MenuDepth=5;
                        m_MenuYawSave=FPS.GetYaw();
                        m_MenuPosSave=input.fps.m_Pos;
                        m_MenuAtSave=input.fps.m_At;
                        m_MenuEyeSave=input.fps.m_Eye;
                        ReadUnlock(ref m_CurrentUnlocks);
                     }
                  }
                  else if (input.fps.GetHealth() <= 0.0f || input.fps.m_Restart)
                  {
                     GamePad.SetVibration(input.input.controllingPlayer, 0.0f, 0.0f);
                     if (input.fps.m_Reserect)
                     {
                        // The fade drops at 0.0015 rather than 0.005, so this fade-out takes a
                        // little over three times as long.
                        m_FadeScalar-=m_GameTime*0.0015f;
                        if (m_FadeScalar <= 0.0f)
                        {
                           // Only a restart resets the pilot fight; both cases restore the pilot's
                           // health and the player's saved position, view, direction and ammo.
                           if (input.fps.m_Restart)
                           {
                              Farmers.ResetPilotFight();
                           }
                           m_FadeScalar=0.0f;
                           Farmers.m_Pilot.BadGuy.Health=100;
                           Farmers.m_Pilot.BadGuy.Reset();
                           input.fps.m_Reserect=false;
                           input.fps.m_Restart=false;
                           input.fps.SetHealth(100.0f);
                           input.fps.m_Pos=input.fps.m_PosDeathSave;
                           FPS.SetYaw(input.fps.m_YawPitchDeathSave.X);
                           FPS.SetPitch(input.fps.m_YawPitchDeathSave.Y);
                           input.fps.m_At=input.fps.m_LookAtDeathSave;
                           input.fps.m_Dir=input.fps.m_DirDeathSave;
                           input.fps.m_556Ammo=input.fps.m_556AmmoSave;
                           input.fps.m_rpgAmmo=input.fps.m_rpgAmmoSave;
                           input.fps.m_fragNages=input.fps.m_fragNagesSave;
                        }
                     }
                  }
                  else if (render.helicopter.m_Extraction || render.helicopter.m_End)
                  {
                     m_FadeScalar-=m_GameTime*0.005f;

                     if (m_FadeScalar < 0.0f)
                     {
                        m_FadeScalar=0.0f;
                     }
                  }
                  else
                  {
                     // In every other case, the fade rises back toward full and is clamped at 1.0.
                     m_FadeScalar+=m_GameTime*0.005f;

                     if (m_FadeScalar > 1.0f)
                     {
                        m_FadeScalar=1.0f;
                     }
                  }

                  // Messages are kept per slot, so each slot carries the message that was set in
                  // the pass that filled it.
                  if (render.helicopter.m_CurrentRoute==render.helicopter.m_Route0 && render.helicopter.m_RouteIndex>2)
                  {
                     m_ButtonMessage[m_DataQueueUpdate]="Press Y To Skip Intro";
                  }
                  else
                  {
                     m_ButtonMessage[m_DataQueueUpdate]="";
                  }

                  // The first five updates get m_GameTime as it is; the later ones get it times
                  // 0.001. All of them get the slot index so their output goes with this pass.
                  Huey.Update(m_GameTime, m_DataQueueUpdate);
                  FPS.Update(m_GameTime, m_DataQueueUpdate);
                  render.grenade.Update(m_GameTime, m_DataQueueUpdate);
                  render.rpg.Update(m_GameTime, m_DataQueueUpdate);
                  Farmers.Update(m_GameTime, m_DataQueueUpdate);
                  CanPlants.Update(m_GameTime*0.001f, m_DataQueueUpdate);
                  Racks.Update(m_GameTime*0.001f, m_DataQueueUpdate);
                  Shed.Update(m_GameTime*0.001f, m_DataQueueUpdate);
                  // m_ExitIsPlaying makes the exit cue play only once.
                  if (level.sheds.m_Done == true && m_ExitIsPlaying == false)
                  {
                     m_ExitIsPlaying = true;
                     m_Exit.Play();
                  }
                  int landMineIndex=0;
                  LandMines.Update(m_GameTime*0.001f, m_DataQueueUpdate);
                  // DistanceSqr returns a squared distance and sets landMineIndex through ref. The
                  // squared value is compared with 300 squared (90000), so the mine blows within
                  // 300 units, and the player's look direction is passed with it.
                  if (level.landmines.DistanceSqr(ref input.fps.m_Pos, ref landMineIndex)<300.0f*300.0f)
                  {
                     Vector3 iDir=input.fps.m_At-input.fps.m_Pos;
                     iDir.Normalize();
                     level.landmines.Blow(landMineIndex, input.fps.m_Pos, iDir);
                  }
                  MGNest.Update(m_GameTime*0.001f, m_DataQueueUpdate);
                  Cabins.Update(m_GameTime*0.001f, m_DataQueueUpdate);
                  Particles.Update(m_GameTime*0.001f, m_DataQueueUpdate);
                  // The pilot health line is shown only if this slot has no message yet, so the
                  // intro skip prompt takes precedence.
                  if (render.helicopter.m_DrawCrash && render.badguy.m_PilotSaved==false && m_ButtonMessage[m_DataQueueUpdate].Length==0)
                  {
                     m_ButtonMessage[m_DataQueueUpdate]="Pilot Health: "+Farmers.m_Pilot.BadGuy.Health.ToString();
                  }
                  if (m_MGNestAheadPlayed==false && Huey.m_AttachedToHuey==false)
                  {
                     Vector3 iDelta=input.fps.GetEyePos()-m_MGNestAheadPos;
                     // The distance is compared squared, so m_MGNestAheadRad is held in squared
                     // units. Each voice cue is played only once, and only while the player is off
                     // the helicopter.
                     if ((iDelta).LengthSquared() < m_MGNestAheadRad)
                     {
                        m_MGNestAheadPlayed=true;
                        Cue vCue=m_AmbientSoundBank.GetCue("mgnestahead");
                        vCue.Play();
                     }
                  }
                  if (m_MineFieldAheadPlayed==false && Huey.m_AttachedToHuey==false)
                  {
                     Vector3 iDelta=input.fps.GetEyePos()-m_MineFieldAheadPos;
                     if ((iDelta).LengthSquared() < m_MineFieldAheadRad)
                     {
                        m_MineFieldAheadPlayed=true;
                        Cue vCue=m_AmbientSoundBank.GetCue("landminesahead");
                        vCue.Play();
                     }
                  }
                  if (m_AmmoDumpAheadPlayed==false && Huey.m_AttachedToHuey==false)
                  {
                     Vector3 iPos=input.fps.GetEyePos();
                     // The ammo dump cue uses a corner test rather than a distance: it fires once
                     // the eye is past the point in both X and Z.
                     if (iPos.X>m_AmmoDumpAheadPos.X && iPos.Z>m_AmmoDumpAheadPos.Z)
                     {
                        m_AmmoDumpAheadPlayed=true;
                        Cue vCue=m_AmbientSoundBank.GetCue("ammodumpahead");
                        vCue.Play();
                     }
                  }


                  // m_InMenu is checked again because the menu fade above may have set it during
                  // this pass. In that case the map and hit indicators are skipped and the slot
                  // gets identity map matrices.
                  if (m_InMenu==false)
                  {
                     float iScaleSpeed=m_GameTime*0.001f;
                     bool iDone=false;
                     // iDone holds for intro route indices 3 to 7.
                     if (render.helicopter.m_CurrentRoute==render.helicopter.m_Route0 && render.helicopter.m_RouteIndex<8 && render.helicopter.m_RouteIndex>2)
                     {
                        iDone=true;
                     }
                     // Each map value moves by m_GameTime*0.001 per pass. At 16 that is 0.016 per
                     // pass, so a move from 0 to 1 takes about 63 passes.
                     if (iDone==true)
                     {
                        targetMapX-=iScaleSpeed;
                        targetMapY-=iScaleSpeed;
                        if (targetMapX < 0.0f)
                        {
                           targetMapX=0.0f;
                        }
                        if (targetMapY < 0.0f)
                        {
                           targetMapY=0.0f;
                        }
                     }
                     else
                     {
                        targetMapX+=iScaleSpeed;
                        targetMapY+=iScaleSpeed;
                        if (targetMapX > 1.0f)
                        {
                           targetMapX=1.0f;
                        }
                        if (targetMapY > 1.0f)
                        {
                           targetMapY=1.0f;
                        }
                     }
                     Vector3 iPos=input.fps.GetEyePos();
                     float iMapScaleX=0.175f;
                     float iMapScaleY=0.3111111f;
                     // During the intro stretch the map grows toward scale 2 and the marker range
                     // toward 0.30. Otherwise they shrink back to 0.85 and 0.15.
                     if (iDone==true)
                     {
                        targetScaleMapX+=iScaleSpeed;
                        targetScaleMapY+=iScaleSpeed;
                        if (targetScaleMapX > 2.0f)
                        {
                           targetScaleMapX=2.0f;
                        }
                        if (targetScaleMapY > 2.0f)
                        {
                           targetScaleMapY=2.0f;
                        }
                        targetMarkerX+=iScaleSpeed;
                        if (targetMarkerX>0.30f)
                        {
                           targetMarkerX=0.30f;
                        }
                     }
                     else
                     {
                        targetScaleMapX-=iScaleSpeed;
                        targetScaleMapY-=iScaleSpeed;
                        if (targetScaleMapX < 0.85f)
                        {
                           targetScaleMapX=0.85f;
                        }
                        if (targetScaleMapY < 0.85f)
                        {
                           targetScaleMapY=0.85f;
                        }
                        targetMarkerX-=iScaleSpeed;
                        if (targetMarkerX < 0.15f)
                        {
                           targetMarkerX=0.15f;
                        }
                     }
                     iMapScaleX*=targetScaleMapX;
                     iMapScaleY*=targetScaleMapY;
                     // With scale 0.85 and targetMap 1, X scale is 0.175*0.85=0.14875 and X offset
                     // is 1-0.14875*2.25≈0.665, while Y scale ≈0.2644 gives a Y offset of ≈0.564.
                     // During the intro, targetMap 0 pulls both offsets to 0.
                     float iMapOffsetX=1.0f-(iMapScaleX*2.25f);
                     float iMapOffsetY=1.0f-(iMapScaleY*1.65f);
                     iMapOffsetX*=targetMapX;
                     iMapOffsetY*=targetMapY;
                     // The map turns against the player's yaw, plus 1.5π; the negative scales
                     // below mirror it on both axes.
                     iMapMatrix=Matrix.CreateRotationZ(FPS.GetYaw()*-1.0f+((float)Math.PI*1.5f));
                     iMapMatrix*=Matrix.CreateScale(-iMapScaleX,-iMapScaleY, 1.0f);
                     iMapMatrix.Translation=new Vector3(iMapOffsetX,iMapOffsetY, 0.0f);
                     Vector3 iTrackerPos;
                     // The tracker points at the first point of route 2 once the sheds are done,
                     // and at the closest plant before that.
                     if (level.sheds.m_Done)
                     {
                        iTrackerPos=render.helicopter.m_Route2[0]-iPos;
                     }
                     else
                     {
                        iTrackerPos=render.canplants.m_ClosestPlant-iPos;
                     }
                     // Height is dropped before the length is taken, so iLength is a horizontal
                     // distance. Z is then moved into Y for the 2D map.
                     iTrackerPos.Y=0.0f;
                     float iLength=iTrackerPos.Length();
                     iTrackerPos.Y=iTrackerPos.Z;
                     iTrackerPos.Z=0.0f;
                     iMarkerMatrix=Matrix.CreateRotationZ(FPS.GetYaw()*1.0f+((float)Math.PI*1.5f));
                     iTrackerPos=Vector3.Transform(iTrackerPos, iMarkerMatrix);
                     iTrackerPos.Normalize();
                     // The marker offset grows with distance up to 6000 units and is capped beyond
                     // that. For example, 3000 units away with targetMarkerX 0.15 gives
                     // 0.5*0.1275≈0.064.
                     if (iLength<6000)
                     {
                        iTrackerPos*=(iLength/6000.0f)*(targetMarkerX*0.85f);
                     }
                     else
                     {
                        iTrackerPos*=targetMarkerX*0.85f;
                     }
                     float iScreenRatio=1280.0f/720.0f;
                     // Y is stretched by 1280/720≈1.78 to make up for a wide screen.
                     iTrackerPos.Y*=iScreenRatio;
                     // The marker is drawn at 8% of the map's scale and placed at the map offset
                     // plus the tracker offset, with Y negated.
                     iMarkerMatrix*=Matrix.CreateScale(-(iMapScaleX*0.08f),-(iMapScaleY*0.08f), 1.0f);
                     iMarkerMatrix.Translation=new Vector3(iMapOffsetX+iTrackerPos.X,iMapOffsetY-iTrackerPos.Y, 0.0f);

                     Vector3 iHitPos=Vector3.Zero;
                     // Up to four bullet hits are taken per pass. Each goes into the first of 16
                     // indicators whose alpha has run out; when all 16 are still visible, the hit
                     // is dropped.
                     for (int iIndex=0; iIndex<4; iIndex++)
                     {
                        if (input.fps.GetBulletHit(m_DataQueueUpdate, ref iHitPos))
                        {
                           for (int iSecondIndex=0; iSecondIndex<16; iSecondIndex++)
                           {
                              if (m_HitIndicatorAlphas[iSecondIndex]<=0.0f)
                              {
                                 m_HitIndicatorAlphas[iSecondIndex]=1.0f;
                                 m_HitIndicatorsVectors[iSecondIndex]=iHitPos;
                                 break;
                              }
                           }
                        }
                     }
                     for (int iIndex=0; iIndex < 16; iIndex++)
                     {
                        // Alpha falls by 0.00075 per unit; at 16 per pass, an indicator lasts
                        // about 83 passes. Its matrix is rebuilt only while it is still visible.
                        m_HitIndicatorAlphas[iIndex] -= m_GameTime*0.00075f;
                        if (m_HitIndicatorAlphas[iIndex] > 0.0f)
                        {
                           Vector3 iDir=m_HitIndicatorsVectors[iIndex]-iPos;
                           iDir.Y=0.0f;
                           Vector3 iLook=input.fps.GetLookAt()-iPos;
                           iLook.Y=0.0f;
                           // Both vectors are flattened before the angle is taken. The cross
                           // product with UnitY then tells which side of the hit direction the
                           // look lies on, and that sets the sign of the rotation.
                           float iAngle=(float)math.math.AngleBetweenVectors(iLook, iDir);
                           iDir.Normalize();
                           iLook.Normalize();
                           Vector3 iUp=Vector3.Cross(Vector3.UnitY, iDir);
                           if (Vector3.Dot(iUp,iLook)>0.0f)
                           {
                              iAngle*=-1.0f;
                           }
                           m_HitIndicators[iIndex]=Matrix.CreateRotationZ(iAngle);
                        }
                     }
                  }
               }
               else
               {
                  // In the menu, the intro is paused rather than stopped, so the IsPaused path
                  // above resumes it later. The layered music is stopped with its volume set to
                  // zero, so it fades in fresh afterward.
                  Huey.PauseSound();
                  if (m_IntroIsPlaying)
                  {
                     m_IntroIsPlaying=false;
                     m_Intro.Pause();
                  }
                  if (m_RoamIsPlaying)
                  {
                     m_RoamIsPlaying=false;
                     m_RoamMusicVolume=0.0f;
                     m_RoamMusic.Stop(AudioStopOptions.Immediate);
                  }
                  if (m_InCombatIsPlaying)
                  {
                     m_InCombatMusicVolume=0.0f;
                     m_InCombatIsPlaying=false;
                     m_InCombatMusic.Stop(AudioStopOptions.Immediate);
                  }
                  if (m_MineIsPlaying)
                  {
                     m_MineIsPlaying=false;
                     m_MineMusicVolume=0.0f;
                     m_MineMusic.Stop(AudioStopOptions.Immediate);
                  }
                  if (m_MenuMusicVolume < m_MusicVolumeMax)
                  {
                     // Menu music comes back ten times faster (0.001) than it fades out during
                     // play (0.0001).
                     m_MenuMusicVolume+=m_GameTime*0.001f;
                     AudioCategory vCat=m_AmbientEngine.GetCategory("Music");
                     vCat.SetVolume(m_MenuMusicVolume);
                  }
                  else
                  {
                     m_MenuMusicVolume=m_MusicVolumeMax;
                  }
                  ProccessMenu(m_DataQueueUpdate);
                  if (m_MenuDeploying)
                  {
                     m_FadeScalar-=m_GameTime*0.005f;
                     if (m_FadeScalar <= 0.0f)
                     {
                        m_FadeScalar=0.0f;
                        m_InMenu=false;
                        m_MenuDeploying=false;
                        // A menu request that the HUD latched while this menu was opening is
                        // dropped, so the mission does not fall straight back into the menu.
                        m_MenuOpening=false;
                        // A zero-length saved position means no camera was saved, so the fixed
                        // menu view is left in place.
                        if ((m_MenuPosSave).Length() != 0.0f)
                        {
                           FPS.SetYaw(m_MenuYawSave);
                           input.fps.m_Pos=m_MenuPosSave;
                           input.fps.m_Eye=m_MenuEyeSave;
                           input.fps.m_At=m_MenuAtSave;
                        }
                     }
                  }
                  else
                  {
                     m_FadeScalar+=m_GameTime*0.005f;

                     if (m_FadeScalar > 1.0f)
                     {
                        m_FadeScalar=1.0f;
                     }
                  }
                  // The FPS and racks still update in the menu, though the camera lines below
                  // replace the FPS view for menu passes.
                  FPS.Update(m_GameTime, m_DataQueueUpdate);
                  Racks.Update(m_GameTime*0.001f, m_DataQueueUpdate);
               }
               if (Input.IsKeyDown(Keys.B))
               {
                  input.fps.SetHealth(100.0f);
               }
               float iYaw=FPS.GetYaw();
               Vector3 iEyePos=input.fps.GetEyePos();
               Vector3 iEyePosAdjust=input.fps.GetEyePosAdjust();
               Vector3 iLookAt=input.fps.GetLookAt();
               if (m_InMenu)
               {
                  // Menu passes force a fixed camera and write it back into the FPS state, which
                  // is why the saved camera is restored on deploy.
                  iYaw=3.6617f;
                  iEyePos=new Vector3(60273,400,52521);
                  iLookAt=new Vector3(57430,400,54115);
                  iEyePosAdjust=iEyePos;
                  FPS.SetYaw(iYaw);
                  input.fps.m_Eye=iEyePos;
                  input.fps.m_Pos=iEyePos;
                  input.fps.m_At=iLookAt;
                  Vector3 iViewDir=Vector3.Up;
                  m_View=Matrix.CreateLookAt(iEyePos, iLookAt, iViewDir);
                  // Each pass feeds the previous m_FOV back through fltLerp, with factor 0.25 and
                  // target π/4 in the menu. This gives π/4.5 in play, and π/7.5 when sighted.
                  m_FOV=math.math.fltLerp(m_FOV, ((float)Math.PI/4.0f), 0.25f);
                  m_Projection=Matrix.CreatePerspectiveFieldOfView(m_FOV, m_AspectRatio, 1.0f, 100000.0f);
               }
               else
               {
                  Vector3 iViewDir=Vector3.Up;
                  // After death, the up vector is rolled around the look direction by
                  // GetDeathRoll, which tilts the view.
                  if (input.fps.GetHealth() <= 0.0f)
                  {
                     Vector3 iLookAtDir=input.fps.GetLookAtAdjust()-input.fps.GetEyePosAdjust();
                     iLookAtDir.Normalize();
                     iViewDir=Vector3.Transform(iViewDir, Matrix.CreateFromAxisAngle(iLookAtDir, input.fps.GetDeathRoll()));
                  }
                  // With the dual M60, the eye is moved 100 units back along the look direction
                  // and 16 up. It looks at a point 1 unit back and 16 up, so the view direction
                  // stays the same.
                  if (input.fps.GetCurWeaponType()==render.weapon.TYPE_DUALM60)
                  {
                     Vector3 iDelta=input.fps.GetLookDirNorm()*100.0f;
                     Vector3 iDelta2=input.fps.GetLookDirNorm()*1.0f;
                     iDelta-=(Vector3.UnitY*16);
                     iDelta2-=(Vector3.UnitY*16);
                     m_View=Matrix.CreateLookAt(input.fps.GetEyePosAdjust()-iDelta, input.fps.GetEyePosAdjust()-iDelta2, iViewDir);
                  }
                  else
                  {
                     m_View=Matrix.CreateLookAt(input.fps.GetEyePosAdjust(), input.fps.GetLookAtAdjust(), iViewDir);
                  }
                  if (input.input.GetSighted() && !render.weapon.Reloading && render.helicopter.m_CurrentRoute!=render.helicopter.m_Route3)
                  {
                     // The aim-assist tutorial is raised to TUTORIAL_DRAW on the first sighted
                     // pass with aim assist on, outside route 0. The freeze check then picks it up
                     // on the next pass.
                     if (input.input.m_AimAssist && m_AimAssistTutorial==TUTORIAL_READY && render.helicopter.m_CurrentRoute!=render.helicopter.m_Route0)
                     {
                        m_AimAssistTutorial=TUTORIAL_DRAW;
                     }
                     float iSightFov=(float)Math.PI/7.5f;
                     m_FOV=math.math.fltLerp(m_FOV, iSightFov, 0.25f);
                  }
                  else
                  {
                     m_FOV=math.math.fltLerp(m_FOV, ((float)Math.PI/4.5f), 0.25f);
                  }
                  m_Projection=Matrix.CreatePerspectiveFieldOfView(m_FOV, m_AspectRatio, 1.0f, 100000.0f);
               }
               worldViewProjection=m_World*m_View*m_Projection;
               m_AmbientDisplacement.X+=0.00002f*m_GameTime;
               m_AmbientDisplacement.Y+=0.00009f*m_GameTime;

               // The frustum uses the plain eye position, not the adjusted one used for the view
               // matrix.
               m_Frustum.Set(m_View,m_Projection,iEyePos);

               // iMult comes to 4500. It sets how far the first light sits from its focus point
               // and the depth range of its box.
               float iMult=3000.0f+(1500.0f*1.0f);
               Vector3 iLightPos=new Vector3(m_LightDir.X,m_LightDir.Y,m_LightDir.Z)*iMult;
               Vector3 iCorePos=iEyePos;
               // Eye and look-at are snapped to a 32-unit grid, so the light's focus changes only
               // when they cross a cell. The int cast truncates toward zero: 40 snaps to 32 and
               // -40 to -32.
               int iX=(int)(iEyePos.X/32.0f);
               int iY=(int)(iEyePos.Y/32.0f);
               int iZ=(int)(iEyePos.Z/32.0f);
               iCorePos.X=iX*32;
               iCorePos.Y=iY*32;
               iCorePos.Z=iZ*32;
               Vector3 iLookAtPos=iLookAt;
               iX=(int)(iLookAt.X/32.0f);
               iY=(int)(iLookAt.Y/32.0f);
               iZ=(int)(iLookAt.Z/32.0f);
               iLookAtPos.X=iX*32;
               iLookAtPos.Y=iY*32;
               iLookAtPos.Z=iZ*32;

               // The focus point is 600 units from the snapped eye, horizontally, toward the
               // snapped look-at.
               iLookAtPos-=iCorePos;
               iLookAtPos.Y=0.0f;
               iLookAtPos.Normalize();
               iLookAtPos=iCorePos+(iLookAtPos*600.0f);

               iLightPos+=iLookAtPos;
               Matrix iLightView=Matrix.CreateLookAt(iLightPos, iLookAtPos, Vector3.Up);

               float iScale=iMult*2.5f;
               float iShadowNear=iMult*0.01f;
               // The box is 6144 by 4096 units, with near 45 and far 11250. Bottom and top are
               // passed as 2048 and -2048, which flips Y compared with the usual order.
               Matrix iLightProj=Matrix.CreateOrthographicOffCenter(-3072, 3072, 2048, -2048, iShadowNear, iScale);

               m_AmbientDisplacement.Z=10000.0f;
               m_AmbientDisplacement.W=65536.0f;

               float roll=0.0f;
               float lightViewScaleX=1.0f;
               float lightViewScaleY=1.0f;
               float lightViewOffsetY=-0.0005875f;
               // The light projection is turned by the negative camera yaw about Z, so it follows
               // the view. The roll is zero.
               Quaternion iCamRotYaw=Quaternion.CreateFromAxisAngle(Vector3.UnitZ, -iYaw);
               Quaternion iCamRotRoll=Quaternion.CreateFromAxisAngle(Vector3.UnitX, roll);
               Matrix iLightViewRotMatrix=Matrix.CreateFromQuaternion(iCamRotRoll*iCamRotYaw);
               Matrix iLightViewScaleMatrix=Matrix.CreateScale(lightViewScaleX, lightViewScaleY, 1.0f);
               iLightViewScaleMatrix.M24=lightViewOffsetY;
               // These overwrite the scale set from lightViewScaleX and Y, leaving 1.8. Under
               // XNA's row-vector convention, M24 adds y times -0.0005875 to w.
               iLightViewScaleMatrix.M11=1.8f;
               iLightViewScaleMatrix.M22=1.8f;
               iLightProj=iLightViewRotMatrix*iLightViewScaleMatrix*iLightProj;

               iMult=5000.0f;
               Vector3 iLightPos2=new Vector3(m_LightDir.X,m_LightDir.Y,m_LightDir.Z)*iMult;
               // The second light takes its direction from the unsnapped look-at, measured from
               // the snapped eye. Its focus is 1000 units ahead, its box is 4096 square, near is
               // 50 and far is 12500.
               iLookAtPos=iLookAt-iCorePos;
               iLookAtPos.Y=0.0f;
               iLookAtPos.Normalize();
               iLookAtPos=iCorePos+(iLookAtPos*1000.0f);
               iLightPos2+=iLookAtPos;
               Matrix iLightView2=Matrix.CreateLookAt(iLightPos2, iLookAtPos, Vector3.Up);

               iScale=iMult*2.5f;
               iShadowNear=iMult*0.01f;
               Matrix iLightProj2=Matrix.CreateOrthographicOffCenter(-2048, 2048, 2048, -2048, iShadowNear, iScale);

               roll=0.0f;
               lightViewScaleX=0.5f;
               lightViewScaleY=0.5f;
               lightViewOffsetY=-0.0f;
               iCamRotYaw=Quaternion.CreateFromAxisAngle(Vector3.UnitZ, -iYaw);
               iCamRotRoll=Quaternion.CreateFromAxisAngle(Vector3.UnitX, roll);
               iLightViewRotMatrix=Matrix.CreateFromQuaternion(iCamRotRoll*iCamRotYaw);
               // This scale of 0.5 is kept because no M11 or M22 override follows, unlike for the
               // first light.
               iLightViewScaleMatrix=Matrix.CreateScale(lightViewScaleX, lightViewScaleY, 1.0f);
               iLightViewScaleMatrix.M24=lightViewOffsetY;
               iLightProj2=iLightViewRotMatrix*iLightViewScaleMatrix*iLightProj2;

               // This is the half-angle of the side culling planes, in radians. Sighted FOV
               // π/7.5≈0.419 is below π/7≈0.449, so aiming narrows it from 0.67 to 0.3.
               float angle=0.67f;
               if (m_FOV < ((float)Math.PI/7.0f))
               {
                  angle=0.3f;
               }
               float yawR=iYaw+angle;
               float yawL=iYaw-angle;

               // normals are supposed to be normalized.
               Quaternion iCamRotOrthogAxis=Quaternion.CreateFromAxisAngle(Vector3.UnitZ, 0.0f);
               // Each plane passes through the eye: D = -dot(normal, eye) gives zero distance at
               // the eye position.
               Vector3 nearPlaneNormal=iLookAt-iEyePos;
               nearPlaneNormal.Normalize();
               float nearD=-Vector3.Dot(nearPlaneNormal,iEyePos);

               Quaternion iCamRotLook=Quaternion.CreateFromAxisAngle(Vector3.UnitY, yawR);
               // iCamRotOrthogAxis is a zero-angle rotation, so the matrix is just the
               // yaw-plus-angle rotation about Y.
               Matrix iCamRotMatrix=Matrix.CreateFromQuaternion(iCamRotLook*iCamRotOrthogAxis);
               Vector3 iLeftPlaneNormal=Vector3.Transform(Vector3.UnitZ, iCamRotMatrix);
               iLeftPlaneNormal.Normalize();
               float leftD=-Vector3.Dot(iLeftPlaneNormal,iEyePos);

               iCamRotLook=Quaternion.CreateFromAxisAngle(Vector3.UnitY, yawL);
               iCamRotMatrix=Matrix.CreateFromQuaternion(iCamRotLook*iCamRotOrthogAxis);
               // The right plane uses -UnitZ turned by yaw minus angle, which mirrors the left
               // plane about the view.
               Vector3 iRightPlaneNormal=Vector3.Transform(-Vector3.UnitZ, iCamRotMatrix);
               iRightPlaneNormal.Normalize();
               float rightD=-Vector3.Dot(iRightPlaneNormal, iEyePos);

               // The slot is filled under the mutex, so tree, grass and terrain never read it
               // half-written, and it is marked 2 only once every field is in place.
               m_UpdateMutex.WaitOne();
               m_DataQueue[m_DataQueueUpdate].eyePos=iEyePos;
               m_DataQueue[m_DataQueueUpdate].eyePosAdjust=iEyePosAdjust;
               m_DataQueue[m_DataQueueUpdate].lookAt=iLookAt;
               m_DataQueue[m_DataQueueUpdate].yaw=iYaw;
               m_DataQueue[m_DataQueueUpdate].pitch=FPS.GetPitch();
               m_DataQueue[m_DataQueueUpdate].up=input.fps.GetUp();
               m_DataQueue[m_DataQueueUpdate].lookStep=input.fps.GetLookStep();

               m_DataQueue[m_DataQueueUpdate].lightPos=new Vector4(iLightPos.X,iLightPos.Y,iLightPos.Z, 1.0f);
               m_DataQueue[m_DataQueueUpdate].lightDir=m_LightDir;
               m_DataQueue[m_DataQueueUpdate].ambientDisplacement=m_AmbientDisplacement;

               m_DataQueue[m_DataQueueUpdate].world=m_World;
               m_DataQueue[m_DataQueueUpdate].view=m_View;

               m_DataQueue[m_DataQueueUpdate].nearPlane.Normal=nearPlaneNormal;
               m_DataQueue[m_DataQueueUpdate].nearPlane.D=nearD;

               m_DataQueue[m_DataQueueUpdate].leftPlane.Normal=iLeftPlaneNormal;
               m_DataQueue[m_DataQueueUpdate].leftPlane.D=leftD;

               m_DataQueue[m_DataQueueUpdate].rightPlane.Normal=iRightPlaneNormal;
               m_DataQueue[m_DataQueueUpdate].rightPlane.D=rightD;

               m_DataQueue[m_DataQueueUpdate].projection=m_Projection;
               m_DataQueue[m_DataQueueUpdate].textureProj=m_TextureProj;
               m_DataQueue[m_DataQueueUpdate].reflection=m_Reflection;

               m_DataQueue[m_DataQueueUpdate].lightView=iLightView;
               m_DataQueue[m_DataQueueUpdate].lightProj=iLightProj;

               m_DataQueue[m_DataQueueUpdate].markerMatrix=iMarkerMatrix;
               m_DataQueue[m_DataQueueUpdate].mapMatrix=iMapMatrix;

               // The first light is written both as lightView and lightProj and as light 0.
               m_DataQueue[m_DataQueueUpdate].lightView0=iLightView;
               m_DataQueue[m_DataQueueUpdate].lightView1=iLightView2;
               m_DataQueue[m_DataQueueUpdate].lightProj0=iLightProj;
               m_DataQueue[m_DataQueueUpdate].lightProj1=iLightProj2;
               m_DataQueue[m_DataQueueUpdate].ambientLight=m_Ambient;
               m_DataQueue[m_DataQueueUpdate].diffuseLight=m_Diffuse;
               m_DataQueue[m_DataQueueUpdate].gameTime=m_GameTime;
               // The three flags are cleared so the check at the top of the loop waits for all
               // three consumers to finish this slot again.
               m_DataQueue[m_DataQueueUpdate].grassUpdate=false;
               m_DataQueue[m_DataQueueUpdate].terrainUpdate=false;
               m_DataQueue[m_DataQueueUpdate].treeUpdate=false;
               // Marking status 2 hands the slot to the render side.
               m_DataQueue[m_DataQueueUpdate].status=DATA_QUEUE_UPDATING;
               m_UpdateMutex.ReleaseMutex();

               // Sleep(0) gives up the rest of the time slice to other ready threads before the
               // next pass.
               Thread.Sleep(0);
               continue;
            }
         }
      }
   }
}
