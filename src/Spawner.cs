using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Underwater
{
    public class Spawner
    {
        float enemyCount;

        int timer;

        int whaloonTimer;
        int slimeTimer;
        int mimicTimer;

        int ttWhaloon;
        int ttSlime;
        int ttMimic;

        int enemiesSpawned;

        float rateOfIncrease = 1;
        float powerPerEnemy = 3 * Constants.PowerUp;
        float reloadPerEnemy = 3 * Constants.ReloadUp;

        float maxPower = 1f;
        float minReload = 15f;

        // No wait shrinks below one second: at 0 or less an enemy came every frame, and Slimes and
        // Mimics, which leave only when shot, piled up until each frame took longer than a tick.
        int minWait = 60;

        public Spawner()
        {
            timer = 0;

            mimicTimer = 0;
            slimeTimer = 0;
            whaloonTimer = 0;

            ttMimic = 4500;
            ttSlime = 240;
            ttWhaloon = 1500;

            enemiesSpawned = 1;
        }

        public void Update(Controller Control, ContentManager Content, Guy Guy)
        {
            timer++;

            slimeTimer++;
            whaloonTimer++;
            mimicTimer++;

            if (slimeTimer >= ttSlime)
            {
                float randPosition = Guy.Position.X + (Constants.Random.Next(320) - 160);
                if (randPosition < 0) { randPosition += 320; }
                if (randPosition > 1280) { randPosition -= 320; }
                // Slimes fall from 300 px above at a random X within 160 px of the player, shifted
                // 320 px back inside 0..1280; health grows with the spawn count.
                Slime slime = new Slime(new Vector2(randPosition, Guy.Position.Y - 300), 3f + enemiesSpawned * powerPerEnemy * 1.5f);
                slime.LoadContent(Content);
                Control.enemies.Add(slime);

                enemiesSpawned++;

                slimeTimer = 0;
                // Each slime shortens the next wait by one frame, starting from 240, down to minWait.
                ttSlime -= 1;
                if (ttSlime < minWait) { ttSlime = minWait; }
            }

            if (enemiesSpawned > 10)
            {
                if (whaloonTimer >= ttWhaloon)
                {
                    // An angle in 0..3.14 radians puts each Whaloon on the upper half circle 320
                    // px from the player.
                    float randDirection = Constants.Random.Next(314) / 100f;
                    Whaloon whaloon = new Whaloon(Guy.Position + new Vector2((float)Math.Cos(randDirection), -(float)Math.Sin(randDirection)) * 320, 9f + enemiesSpawned * powerPerEnemy * 1.5f);
                    whaloon.LoadContent(Content);
                    Control.enemies.Add(whaloon);

                    whaloonTimer = 0;
                    // The first wait is 1500 frames; after that it drops to 600 and then 5 less
                    // each spawn, down to minWait.
                    if (ttWhaloon > 600) { ttWhaloon = 600; }
                    ttWhaloon -= 5;
                    if (ttWhaloon < minWait) { ttWhaloon = minWait; }
                }
            }

            // Mimics start only after 25 spawns, 120 px on the side the player faces, mirrored if
            // out of bounds.
            if (enemiesSpawned > 25)
            {
                if (mimicTimer >= ttMimic)
                {
                    int direction = -1;
                    if (Guy.IsMirrored) { direction = 1; }

                    direction *= 120;

                    if (Guy.Position.X + direction <= 0 || Guy.Position.X + direction >= 1280)
                    { direction *= -1; }

                    Mimic mimic = new Mimic(new Vector2(Guy.Position.X + direction, Guy.Position.Y), 20f + enemiesSpawned * powerPerEnemy * 1.5f);
                    mimic.LoadContent(Content);
                    Control.enemies.Add(mimic);

                    mimicTimer = 0;
                    // First wait is 4500 frames, then 1200, then 10 fewer each time, down to minWait.
                    if (ttMimic > 1200) { ttMimic = 1200; } else { ttMimic -= 10; }
                    if (ttMimic < minWait) { ttMimic = minWait; }
                }
            }
        }
    }
}
