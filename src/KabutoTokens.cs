/*
 * Builds every display string of the character in English and Spanish and passes each one to
 * Language.Add under a key made of KabutoSurvivor.KABUTO_PREFIX plus a suffix. Init calls
 * AddEnglish first, which uses the two-argument Language.Add. It then calls AddSpanish, which
 * loops over spanishLanguages and passes each code as a third argument, so the Spanish set goes
 * out once per code. Skill descriptions are interpolated strings that read KabutoStaticValues when
 * they are built, with P turning damage coefficients into whole percents, so later changes to
 * those fields do not reach text already built. Highlighting is done with <style=...> tags inside
 * the strings.
 */
using KabutoMod.Modules;


namespace KabutoMod.Survivors.Kabuto
{
    /// <summary>
    /// Registers every display string of the character under one key prefix, once per language.
    /// Keys are the prefix plus a suffix, e.g. "QUANENIA_KABUTO_NAME". The English and Spanish
    /// blocks must cover the same suffixes.
    /// </summary>
    public static class KabutoTokens
    {
        /// <summary>
        /// This is the only public member. Both helpers build their text from KabutoStaticValues
        /// during this call, so it has to run after those fields hold the numbers the text should
        /// show. Calling it again passes every key to Language.Add a second time, and what that
        /// does is up to Language.
        /// </summary>
        public static void Init()
        {
            // AddEnglish passes no language code, so the two-argument overload of Language.Add
            // decides where these strings go.
            AddEnglish();

            // Runs after the English block; every code in spanishLanguages gets the same suffixes
            // with Spanish text.
            AddSpanish();
        }

        /// <summary>
        /// Each string is built once here, so the numbers in it are the KabutoStaticValues fields
        /// as they stand during this call.
        /// </summary>
        private static void AddEnglish()
        {
            // Every key below starts with this prefix, so changing KABUTO_PREFIX renames all keys
            // at once, and a lookup with any other prefix misses these strings.
            string prefix = KabutoSurvivor.KABUTO_PREFIX;

            // Environment.NewLine is "\r\n" on Windows and "\n" elsewhere; each paragraph ends
            // with nl + nl, so one blank line separates the tips.
            string nl = System.Environment.NewLine;


            // Plain concatenation with no numbers, so this text does not follow
            // KabutoStaticValues. Each "< ! >" paragraph is one tip, and the Spanish desc holds
            // the same five tips in the same order.
            string desc = "Kabuto is a strategist: his snakes mark, his summons fight. " +
                          "Up close, the snake's bearer takes over.<color=#CCD3E0>" + nl + nl +
                          "< ! > Every summon of yours goes first for what your snakes of " +
                          "command bit." + nl + nl +
                          "< ! > Bury snakes where the enemies will come, and raise your " +
                          "ANBU guards to hold them off." + nl + nl +
                          "< ! > Enemies dying near you are Sacrifices: the Edo Tensei " +
                          "spends them to make its reanimated stronger." + nl + nl +
                          "< ! > X: the snake's bearer, a brawler with the white snake " +
                          "and the Sage Arts of Ryuchi Cave." + nl + nl +
                          "< ! > Chakra control: hold Jump against a wall to run on it." + nl + nl;


            // The name is the same text in both languages; AddSpanish also passes "Kabuto".
            Language.Add(prefix + "NAME", "Kabuto");

            Language.Add(prefix + "DESCRIPTION", desc);

            // SUBTITLE, LORE and the two OUTRO keys are plain literals with no numbers, so only
            // wording changes touch them.
            Language.Add(prefix + "SUBTITLE", "The Snake's Heir");

            Language.Add(prefix + "LORE", "Orochimaru's right hand, spy of a hundred masters and none, a medical ninja who took his teacher's cells into himself. He raised the dead of the whole ninja world with the Edo Tensei and fought a war with them, until he found out who he was.");

            Language.Add(prefix + "OUTRO_FLAVOR", "..and so Kabuto left, sure at last of who he was.");

            Language.Add(prefix + "OUTRO_FAILURE", "..and so Kabuto fell, still searching for himself.");

            // GUARD_NAME and SKIN_NAME name the ANBU guards and the shed skin rather than skills,
            // and neither has a _DESCRIPTION partner.
            Language.Add(prefix + "GUARD_NAME", "ANBU Corpse");

            Language.Add(prefix + "SKIN_NAME", "Shed Skin");


            // From here on, each skill gets a _NAME and a _DESCRIPTION key. The order is PASSIVE,
            // PRIMARY, SECONDARY, UTILITY, SPECIAL, then the SNAKE_ set, and AddSpanish has to
            // match them one for one.
            Language.Add(prefix + "PASSIVE_NAME", "Sacrifices");

            // Stat numbers in these descriptions come from KabutoStaticValues, as in the Spanish
            // block. Here {sacrificeRange:0} prints "30" and P(sacrificeDamage) prints "10",
            // giving "+10% damage".
            Language.Add(prefix + "PASSIVE_DESCRIPTION",
                $"Every enemy that dies within {KabutoStaticValues.sacrificeRange:0}m of you, " +
                $"whoever kills it, is a <style=cIsHealth>Sacrifice</style> " +
                $"({KabutoStaticValues.sacrificeLifetime:0}s each, no limit). " +
                $"The <style=cIsDamage>Edo Tensei</style> spends them all: " +
                $"<style=cIsDamage>+{P(KabutoStaticValues.sacrificeDamage)}% damage</style> " +
                "each for its reanimated.");


            Language.Add(prefix + "PRIMARY_NAME", "Snakes of Command");

            // {markDuration:0} rounds to whole seconds, so a value of 4.6 shows "5". P(markBonus)
            // with 0.25 shows "+25%", where the "+" is literal text placed before the number.
            Language.Add(prefix + "PRIMARY_DESCRIPTION",
                $"Fling little snakes out of your sleeves, one hand and then the other: " +
                $"<style=cIsDamage>{P(KabutoStaticValues.dartDamage)}%</style> each. " +
                $"What they bite is <style=cIsUtility>marked</style> for " +
                $"{KabutoStaticValues.markDuration:0}s: <style=cIsUtility>all your summons " +
                $"go for it first</style> and deal it " +
                $"<style=cIsDamage>+{P(KabutoStaticValues.markBonus)}%</style>.");


            // The "0.#" and "0" formats use the current thread culture, not the language being
            // registered. On a machine whose culture writes decimals with a comma, a
            // trapRootDuration of 1.5 can show "1,5", even in this English text.
            Language.Add(prefix + "SECONDARY_NAME", "Hidden Snakes");

            // The "0.#" format keeps a decimal only when there is one, so 1.5 prints "1.5". Plain
            // ints like {trapMax} print as they are.
            Language.Add(prefix + "SECONDARY_DESCRIPTION",
                $"Throw a snake that <style=cIsUtility>sticks to any surface</style> " +
                $"(up to {KabutoStaticValues.trapMax} at once). An enemy that comes " +
                $"within {KabutoStaticValues.trapTriggerRadius:0}m wakes it: it leaps out, " +
                $"bites for <style=cIsDamage>{P(KabutoStaticValues.trapDamage)}%</style> " +
                $"and <style=cIsUtility>holds it</style> {KabutoStaticValues.trapRootDuration:0.#}s, " +
                $"then hides again ({KabutoStaticValues.trapRearm:0}s).");


            // The dash distance, lifetime and taunt radius print rounded to whole meters or
            // seconds. The count in "two ANBU corpses" is fixed text and does not come from
            // KabutoStaticValues.
            Language.Add(prefix + "UTILITY_NAME", "Shikabane Kuchiyose");

            // {guardInvulnerable:0.#} prints "1" with no trailing ".0". P(guardSlashDamage) prints
            // "150" and P(guardSpeed) prints "40".
            Language.Add(prefix + "UTILITY_DESCRIPTION",
                $"<style=cIsUtility>Dash {KabutoStaticValues.guardDashDistance:0}m toward the " +
                $"crosshair in a trail of smoke</style> and stay <style=cIsUtility>unhurt" +
                $"</style> for {KabutoStaticValues.guardInvulnerable:0.#}s more, " +
                $"leaving <style=cIsUtility>two ANBU corpses</style> where you stood for " +
                $"{KabutoStaticValues.guardLifetime:0}s: they <style=cIsUtility>" +
                $"taunt every enemy within {KabutoStaticValues.guardTauntRadius:0}m</style> " +
                $"and leap at them, cutting for " +
                $"<style=cIsDamage>{P(KabutoStaticValues.guardSlashDamage)}%</style>. " +
                $"You run <style=cIsUtility>+{P(KabutoStaticValues.guardSpeed)}% faster" +
                $"</style> for {KabutoStaticValues.guardSpeedDuration:0.#}s.");


            // "Two coffins" and "two of your reanimated" are fixed words, while coffinDamage and
            // reanimatedBrawl are read from KabutoStaticValues. reanimatedBrawl prints rounded to
            // whole seconds.
            Language.Add(prefix + "SPECIAL_NAME", "Kuchiyose: Edo Tensei");

            // P(coffinDamage) prints "300", so the coffins read "300%".
            Language.Add(prefix + "SPECIAL_DESCRIPTION",
                $"Two coffins burst out of the ground before you " +
                $"(<style=cIsDamage>{P(KabutoStaticValues.coffinDamage)}%</style>) " +
                $"and two of your <style=cIsUtility>reanimated</style> step out, with your " +
                $"items. Each casts one of its own jutsu at a <style=cIsDamage>boss</style>, " +
                $"an <style=cIsDamage>elite</style> or what you marked, fights near you for " +
                $"{KabutoStaticValues.reanimatedBrawl:0}s and crumbles to ash. Spends your " +
                $"<style=cIsHealth>Sacrifices</style>.");


            // SNAKE_ skills (the power-up's kit)


            Language.Add(prefix + "SNAKE_NAME", "The Snake's Bearer");

            // {formArmor:0} prints "20" armor, and P(biteHeal) prints "10" for the share of bite
            // damage healed.
            Language.Add(prefix + "SNAKE_DESCRIPTION",
                $"Throw off your cloak and fight with the white snake: new skills and " +
                $"<style=cIsUtility>+{KabutoStaticValues.formArmor:0} armor</style>. " +
                $"Its gauge fills with your jutsu and with your and your summons' kills; " +
                $"X from a quarter. " +
                $"Every blow that lands gives you <style=cIsUtility>Ryuchi's energy</style>; " +
                $"your bites <style=cIsHealing>heal {P(KabutoStaticValues.biteHeal)}%" +
                $"</style> of their damage. Turn back early and what's left becomes " +
                $"<style=cIsHealth>Sacrifices</style>; run it dry and the natural energy " +
                $"<style=cIsHealth>turns you to stone: rooted for " +
                $"{KabutoStaticValues.petrifiedDuration:0}s</style> (you can still attack).");


            // airStrikeDamage is a separate field from the strikeDamage array, so the in-air
            // number does not follow the ground combo.
            Language.Add(prefix + "SNAKE_PRIMARY_NAME", "Snake Whips");

            // These three percents come from
            // KabutoStaticValues.strikeDamage, so they follow its values. The array needs at least
            // three entries, or Init throws IndexOutOfRangeException. The "3x" in front of the
            // third entry is a literal and is not read from anywhere.
            Language.Add(prefix + "SNAKE_PRIMARY_DESCRIPTION",
                $"White snakes lash out of your body and bite the enemy in front of you " +
                $"(up to {KabutoStaticValues.whipRange:0}m, they find it themselves): " +
                $"<style=cIsDamage>{P(KabutoStaticValues.strikeDamage[0])}%</style>, " +
                $"<style=cIsDamage>{P(KabutoStaticValues.strikeDamage[1])}%</style>, then " +
                $"<style=cIsDamage>{3}x" +
                $"{P(KabutoStaticValues.strikeDamage[2])}%" +
                $"</style>. In the air, <style=cIsDamage>" +
                $"{P(KabutoStaticValues.airStrikeDamage)}%</style>.");


            // The count before "x" comes from nestBites, but "Four big white snakes" is fixed
            // text, so the two can differ if nestBites changes. nestCharges prints exactly as the
            // field holds it.
            Language.Add(prefix + "SNAKE_SECONDARY_NAME", "Snakes' Nest");

            // Reads as "4x125%".
            Language.Add(prefix + "SNAKE_SECONDARY_DESCRIPTION",
                $"Four big white snakes burst out of the ground where you aim " +
                $"(up to {KabutoStaticValues.nestRange:0}m) and bite down one after " +
                $"another: <style=cIsDamage>{KabutoStaticValues.nestBites}x" +
                $"{P(KabutoStaticValues.nestDamage)}%</style> in " +
                $"{KabutoStaticValues.nestRadius:0}m, the last " +
                $"<style=cIsUtility>throwing up</style> what it bites. " +
                $"{KabutoStaticValues.nestCharges} charges.");


            // slitherDistance and skinLifetime both print rounded to whole numbers, so a
            // skinLifetime of 2.4 shows "2".
            Language.Add(prefix + "SNAKE_UTILITY_NAME", "Shedding");

            // {slitherDistance:0} prints "14" and P(skinBurstDamage) prints "300".
            Language.Add(prefix + "SNAKE_UTILITY_DESCRIPTION",
                $"Shed your skin and dash {KabutoStaticValues.slitherDistance:0}m " +
                $"any way you move, out of reach. The empty skin stays, drawing the " +
                $"enemies, and bursts after {KabutoStaticValues.skinLifetime:0}s for " +
                $"<style=cIsDamage>{P(KabutoStaticValues.skinBurstDamage)}%</style>.");


            // The dragon count comes from roarDragons and prints as the field holds it, while
            // roarRange and roarRadius print rounded to whole meters.
            Language.Add(prefix + "SNAKE_SPECIAL_NAME", "Sage Art: White Rage");

            // P(roarDamage) prints "250" and P(roarPerEnergy) prints "60".
            Language.Add(prefix + "SNAKE_SPECIAL_DESCRIPTION",
                $"Release {KabutoStaticValues.roarDragons} red dragons that " +
                $"<style=cIsUtility>seek out the nearest enemies</style> in any direction " +
                $"(up to {KabutoStaticValues.roarRange:0}m). Each coils round " +
                $"its purple ball beside its enemy and the ball bursts in blinding light and " +
                $"sound: <style=cIsDamage>{P(KabutoStaticValues.roarDamage)}%" +
                $"</style> in {KabutoStaticValues.roarRadius:0}m and " +
                $"<style=cIsUtility>stuns</style>, " +
                $"<style=cIsDamage>+{P(KabutoStaticValues.roarPerEnergy)}%</style> " +
                $"in all per point of <style=cIsUtility>Ryuchi's energy</style> (all spent).");
        }


        /// <summary>
        /// A 0.0..1.0 coefficient as a percentage with no decimals.
        /// </summary>
        private static string P(float coefficient)
        {
            // Multiplies by 100 and formats with "0", which rounds to the nearest whole number and
            // prints no decimals or group separators. For example, 0.333f gives 33.3 and prints
            // "33", and 2.5f gives 250 and prints "250". A product that float error leaves
            // slightly off a whole number still prints that whole number. Coefficients above 1
            // give values over 100, and a negative coefficient prints with a minus sign.
            return (100f * coefficient).ToString("0");
        }


        /// <summary>
        /// Each code here gets the full Spanish set in AddSpanish. Adding a code adds a whole copy
        /// with no other change, and an empty array would send no Spanish text at all.
        /// </summary>
        private static readonly string[] spanishLanguages =
        {
            "es-419", // Latin American

            "es-ES" // European

        };


        /// <summary>
        /// Must register the same suffixes as AddEnglish.
        /// </summary>
        private static void AddSpanish()
        {
            string prefix = KabutoSurvivor.KABUTO_PREFIX;

            string nl = System.Environment.NewLine;


            // Built once before the loop and passed unchanged for every code. It must keep the
            // same tips in the same order as the English desc.
            string desc = "Kabuto es un estratega: sus serpientes marcan y sus invocaciones " +
                          "pelean. Cuerpo a cuerpo, toma el relevo el portador de la serpiente.<color=#CCD3E0>" +
                          nl + nl +
                          "< ! > Todas tus invocaciones van primero a por lo que mordieron tus " +
                          "serpientes de mando." + nl + nl +
                          "< ! > Lanza serpientes a suelos y paredes por donde vendrán los " +
                          "enemigos y levanta a tus guardias ANBU para frenarlos." + nl + nl +
                          "< ! > Los enemigos que mueren cerca de ti son Sacrificios: el Edo " +
                          "Tensei los gasta para hacer más fuertes a sus reanimados." + nl + nl +
                          "< ! > X: el portador de la serpiente, cuerpo a cuerpo con la serpiente " +
                          "blanca y las Artes Sabias de la cueva Ryūchi." + nl + nl +
                          "< ! > Control del chakra: mantén Saltar contra una pared para correr " +
                          "por ella." + nl + nl;


            // Each pass sends every Spanish key for one code. The interpolated descriptions are
            // rebuilt on each pass from the current fields, so both codes get the same numbers
            // unless the fields change between passes.
            foreach (string lang in spanishLanguages)
            {
                // Each call passes lang as the third argument. Leaving it out on any call would
                // send that string through the two-argument overload that AddEnglish uses.
                Language.Add(prefix + "NAME", "Kabuto", lang);

                Language.Add(prefix + "DESCRIPTION", desc, lang);

                Language.Add(prefix + "SUBTITLE", "El heredero de la serpiente", lang);

                // LORE, OUTRO_FLAVOR and OUTRO_FAILURE mirror the English literals and carry no
                // numbers.
                Language.Add(prefix + "LORE", "La mano derecha de Orochimaru, espía de cien " +
                                              "amos y de ninguno, un ninja médico que tomó en " +
                                              "sí las células de su maestro. Levantó a los " +
                                              "muertos de todo el mundo ninja con el Edo Tensei " +
                                              "y libró una guerra con ellos, hasta que descubrió " +
                                              "quién era.", lang);

                Language.Add(prefix + "OUTRO_FLAVOR", "..y así se fue Kabuto, seguro al fin de " +
                                                      "quién era.", lang);

                Language.Add(prefix + "OUTRO_FAILURE", "..y así cayó Kabuto, buscándose todavía.",
                             lang);

                Language.Add(prefix + "GUARD_NAME", "Cadáver ANBU", lang);

                Language.Add(prefix + "SKIN_NAME", "Piel mudada", lang);


                // Keeps the same suffix order as AddEnglish, so a missing or extra key shows up
                // when the two blocks are read side by side.
                Language.Add(prefix + "PASSIVE_NAME", "Sacrificios", lang);

                Language.Add(prefix + "PASSIVE_DESCRIPTION",
                    $"Cada enemigo que muere a {KabutoStaticValues.sacrificeRange:0}m o " +
                    $"menos de ti, lo mate quien lo mate, es un " +
                    $"<style=cIsHealth>Sacrificio</style> " +
                    $"({KabutoStaticValues.sacrificeLifetime:0}s cada uno, sin tope). " +
                    $"El <style=cIsDamage>Edo Tensei</style> los gasta todos: " +
                    $"<style=cIsDamage>+{P(KabutoStaticValues.sacrificeDamage)}% de " +
                    $"daño</style> cada uno para sus reanimados.", lang);


                Language.Add(prefix + "PRIMARY_NAME", "Serpientes de mando", lang);

                Language.Add(prefix + "PRIMARY_DESCRIPTION",
                    $"Lanza pequeñas serpientes desde las mangas, una mano y luego la otra: " +
                    $"<style=cIsDamage>{P(KabutoStaticValues.dartDamage)}%</style> cada una. " +
                    $"Lo que muerden queda <style=cIsUtility>marcado</style> " +
                    $"{KabutoStaticValues.markDuration:0}s: <style=cIsUtility>todas tus " +
                    $"invocaciones van primero a por ello</style> y le hacen " +
                    $"<style=cIsDamage>+{P(KabutoStaticValues.markBonus)}%" +
                    $"</style>.", lang);


                Language.Add(prefix + "SECONDARY_NAME", "Serpientes ocultas", lang);

                // Same fields and formats as the English one, including "0.#" for trapRootDuration
                // with its culture-dependent decimal separator.
                Language.Add(prefix + "SECONDARY_DESCRIPTION",
                    $"Lanza una serpiente que <style=cIsUtility>se pega a cualquier " +
                    $"superficie</style> (hasta {KabutoStaticValues.trapMax} a la vez). " +
                    $"Un enemigo a {KabutoStaticValues.trapTriggerRadius:0}m o menos la " +
                    $"despierta: salta, muerde por <style=cIsDamage>" +
                    $"{P(KabutoStaticValues.trapDamage)}%</style> y lo <style=cIsUtility>" +
                    $"inmoviliza</style> {KabutoStaticValues.trapRootDuration:0.#}s, y " +
                    $"vuelve a esconderse ({KabutoStaticValues.trapRearm:0}s).", lang);


                // The UTILITY and SPECIAL names are the same text as in English.
                Language.Add(prefix + "UTILITY_NAME", "Shikabane Kuchiyose", lang);

                Language.Add(prefix + "UTILITY_DESCRIPTION",
                    $"<style=cIsUtility>Te lanzas {KabutoStaticValues.guardDashDistance:0}m hacia " +
                    $"el punto de mira en una estela de humo</style> y sigues <style=cIsUtility>" +
                    $"ileso</style> {KabutoStaticValues.guardInvulnerable:0.#}s más, y " +
                    $"dejas <style=cIsUtility>dos cadáveres ANBU</style> donde estabas durante " +
                    $"{KabutoStaticValues.guardLifetime:0}s: <style=cIsUtility>provocan " +
                    $"a todos los enemigos a {KabutoStaticValues.guardTauntRadius:0}m" +
                    $"</style> y saltan a cortarlos por <style=cIsDamage>" +
                    $"{P(KabutoStaticValues.guardSlashDamage)}%</style>. Corres un <style=" +
                    $"cIsUtility>+{P(KabutoStaticValues.guardSpeed)}%</style> más rápido " +
                    $"{KabutoStaticValues.guardSpeedDuration:0.#}s.", lang);


                Language.Add(prefix + "SPECIAL_NAME", "Kuchiyose: Edo Tensei", lang);

                Language.Add(prefix + "SPECIAL_DESCRIPTION",
                    $"Dos ataúdes salen del suelo delante de ti (<style=cIsDamage>" +
                    $"{P(KabutoStaticValues.coffinDamage)}%</style>) y de ellos dos de " +
                    $"tus <style=cIsUtility>reanimados</style>, con tus objetos. Cada uno " +
                    $"lanza uno de sus jutsus a un <style=cIsDamage>jefe</style>, a un " +
                    $"<style=cIsDamage>élite</style> o a lo que marcaste, pelea a tu lado " +
                    $"{KabutoStaticValues.reanimatedBrawl:0}s y se deshace en ceniza. " +
                    $"Gasta tus <style=cIsHealth>Sacrificios</style>.", lang);


                // SNAKE_ skills, Spanish


                Language.Add(prefix + "SNAKE_NAME", "El portador de la serpiente", lang);

                // Uses the same fields as the English SNAKE_DESCRIPTION: formArmor, biteHeal and
                // petrifiedDuration.
                Language.Add(prefix + "SNAKE_DESCRIPTION",
                    $"Arráncate la capa y pelea con la serpiente blanca: habilidades nuevas " +
                    $"y <style=cIsUtility>+{KabutoStaticValues.formArmor:0} de " +
                    $"armadura</style>. Su barra se llena con tus jutsus y con tus muertes y " +
                    $"las de tus invocaciones; X desde un cuarto. " +
                    $"Cada golpe que acierta te da <style=cIsUtility>energía de Ryūchi" +
                    $"</style>; tus mordiscos te <style=cIsHealing>curan el " +
                    $"{P(KabutoStaticValues.biteHeal)}%</style> de su daño. " +
                    $"Si vuelves antes, lo que quede se convierte en <style=cIsHealth>" +
                    $"Sacrificios</style>; si la vacías, la energía natural <style=cIsHealth>" +
                    $"te petrifica: inmóvil {KabutoStaticValues.petrifiedDuration:0}s" +
                    $"</style> (puedes seguir atacando).", lang);


                Language.Add(prefix + "SNAKE_PRIMARY_NAME", "Látigos de serpiente", lang);

                // Indexes strikeDamage 0 to 2 like the English block, so it needs the same three
                // entries, and the "3x" here is fixed text in the same way.
                Language.Add(prefix + "SNAKE_PRIMARY_DESCRIPTION",
                    $"Serpientes blancas salen disparadas de tu cuerpo y muerden al enemigo " +
                    $"que tienes delante (hasta {KabutoStaticValues.whipRange:0}m, " +
                    $"lo buscan solas): <style=cIsDamage>" +
                    $"{P(KabutoStaticValues.strikeDamage[0])}%</style>, <style=cIsDamage>" +
                    $"{P(KabutoStaticValues.strikeDamage[1])}%</style> y después " +
                    $"<style=cIsDamage>{3}x" +
                    $"{P(KabutoStaticValues.strikeDamage[2])}%" +
                    $"</style>. En el aire, <style=cIsDamage>" +
                    $"{P(KabutoStaticValues.airStrikeDamage)}%</style>.", lang);


                Language.Add(prefix + "SNAKE_SECONDARY_NAME", "Nido de serpientes", lang);

                // Here too "Cuatro" is fixed text, while the count before "x" is read from
                // nestBites.
                Language.Add(prefix + "SNAKE_SECONDARY_DESCRIPTION",
                    $"Cuatro grandes serpientes blancas salen del suelo donde apuntas (hasta " +
                    $"{KabutoStaticValues.nestRange:0}m) y muerden una tras otra: " +
                    $"<style=cIsDamage>{KabutoStaticValues.nestBites}x" +
                    $"{P(KabutoStaticValues.nestDamage)}%</style> en " +
                    $"{KabutoStaticValues.nestRadius:0}m; la última <style=" +
                    $"cIsUtility>lanza por los aires</style> lo que muerde. " +
                    $"{KabutoStaticValues.nestCharges} cargas.", lang);


                Language.Add(prefix + "SNAKE_UTILITY_NAME", "Muda de piel", lang);

                Language.Add(prefix + "SNAKE_UTILITY_DESCRIPTION",
                    $"Muda la piel y sal disparado {KabutoStaticValues.slitherDistance:0}m " +
                    $"hacia donde te muevas, fuera de alcance. La piel vacía se queda atrayendo " +
                    $"a los enemigos y revienta a los {KabutoStaticValues.skinLifetime:0}s por " +
                    $"<style=cIsDamage>{P(KabutoStaticValues.skinBurstDamage)}%</style>.", lang);


                // The key is the same as in English, but the Spanish name is not a word-for-word
                // match of "Sage Art: White Rage".
                Language.Add(prefix + "SNAKE_SPECIAL_NAME", "Arte Sabio: Hakugeki", lang);

                // Same fields as the English text: roarDragons, roarRange, roarDamage, roarRadius
                // and roarPerEnergy.
                Language.Add(prefix + "SNAKE_SPECIAL_DESCRIPTION",
                    $"Suelta {KabutoStaticValues.roarDragons} dragones rojos que " +
                    $"<style=cIsUtility>buscan a los enemigos más cercanos</style> en cualquier " +
                    $"dirección (hasta {KabutoStaticValues.roarRange:0}m). Cada " +
                    $"uno se enrosca junto a su enemigo y su bola morada estalla en luz y sonido " +
                    $"cegadores: <style=cIsDamage>" +
                    $"{P(KabutoStaticValues.roarDamage)}%</style> en " +
                    $"{KabutoStaticValues.roarRadius:0}m y <style=cIsUtility>" +
                    $"aturde</style>, <style=cIsDamage>+" +
                    $"{P(KabutoStaticValues.roarPerEnergy)}%</style> en total por " +
                    $"punto de <style=cIsUtility>energía de Ryūchi</style> (la gasta toda).",
                             lang);
            }
        }
    }
}
