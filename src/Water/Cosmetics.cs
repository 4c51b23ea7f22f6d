/*
 * Builds a fixed catalogue of water, glass and pencil cosmetics, indexes each category by id, and
 * saves ownership and the current selection through SecurePrefs. Every storage key is built from
 * the category word and the item id. Init must run before any lookup: it fills the three public
 * arrays, copies them into private id dictionaries, then grants and equips each category's first
 * entry if it is not already owned. An item is owned either permanently, through a flag key, or
 * for a limited time, through a duration and a start time in whole UTC seconds; HasItem checks
 * both. The GetUsed methods read the stored selection, fall back to the first entry for unknown
 * ids, and rewrite the selection when the item is no longer owned.
 */
using Five;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Water
{
    /// <summary>
    /// A static holder, so all state lives in static fields shared across the program: one
    /// catalogue, and one stored selection per category.
    /// </summary>
    public static class Cosmetics
    {
        /// <summary>
        /// Filled by Init. Element 0 of each array is the free default that every lookup falls back
        /// to, so each array needs at least one entry and slot 0 must stay a usable item. The
        /// arrays are null until Init runs, and any Get call made before then fails on them.
        /// </summary>
        public static CosmeticWater[] allWaters;
        public static CosmeticGlass[] allGlasses;
        public static CosmeticPencil[] allPencils;

        /// <summary>
        /// Id-to-item indexes built from the arrays by PutArrayToDictionary. They are created once
        /// with the class and never cleared, so a second run of Init would make Dictionary.Add
        /// throw on the ids already present.
        /// </summary>
        private static Dictionary<string, CosmeticWater> watersDict = new Dictionary<string, CosmeticWater>();
        private static Dictionary<string, CosmeticGlass> glassesDict = new Dictionary<string, CosmeticGlass>();
        private static Dictionary<string, CosmeticPencil> pencilsDict = new Dictionary<string, CosmeticPencil>();

        /// <summary>
        /// Fills the catalogue in a fixed order: waters, then glasses, then pencils, each followed
        /// by building its dictionary, and finally grants the defaults. Items are built with object
        /// initializers, so any field an entry does not set keeps its default; for example,
        /// isLimited stays false on the regular items.
        /// </summary>
        public static void Init()
        {
            // These sizes must equal the number of entries assigned below. One assignment too many
            // throws IndexOutOfRangeException. One too few leaves a null slot, which
            // PutArrayToDictionary dereferences when it calls SetupRemoteVars. Right now 25
            // waters, 26 glasses and 20 pencils are assigned.
            var watersCount = 25;
            var glassesCount = 26;
            var pencilsCount = 20;

            allWaters = new CosmeticWater[watersCount];
            allGlasses = new CosmeticGlass[glassesCount];
            allPencils = new CosmeticPencil[pencilsCount];

            //water
            var water = new CosmeticWater
            {
                id = "water-01",
                price = 0,
                color = new Color32(82, 174, 235, 255),
            };
            // Price 0 marks the starter water. Init unlocks and equips index 0 when it is not
            // owned, and GetWater and GetUsedWater return it as their fallback.
            allWaters[0] = water;

            water = new CosmeticWater
            {
                id = "water-02",
                price = 1000,
                color = new Color32(148, 210, 66, 255),
            };
            // The regular waters at indices 1 to 14 all cost 1000 and differ only by colour.
            allWaters[1] = water;

            water = new CosmeticWater
            {
                id = "water-03",
                price = 1000,
                color = new Color32(255, 255, 0, 255),
            };
            allWaters[2] = water;

            water = new CosmeticWater
            {
                id = "water-04",
                price = 1000,
                color = new Color32(253, 177, 60, 255),
            };
            allWaters[3] = water;

            water = new CosmeticWater
            {
                id = "water-05",
                price = 1000,
                color = new Color32(253, 85, 60, 255),
            };
            allWaters[4] = water;

            water = new CosmeticWater
            {
                id = "water-06",
                price = 1000,
                color = new Color32(178, 179, 178, 255),
            };
            allWaters[5] = water;

            water = new CosmeticWater
            {
                id = "water-07",
                price = 1000,
                color = new Color32(52, 51, 52, 255),
            };
            allWaters[6] = water;

            water = new CosmeticWater
            {
                id = "water-08",
                price = 1000,
                color = new Color32(198, 76, 195, 255),
            };
            allWaters[7] = water;

            water = new CosmeticWater
            {
                id = "water-09",
                price = 1000,
                color = new Color32(255, 89, 159, 255),
            };
            allWaters[8] = water;

            water = new CosmeticWater
            {
                id = "water-10",
                price = 1000,
                color = new Color32(181, 110, 41, 255),
            };
            allWaters[9] = water;

            water = new CosmeticWater
            {
                id = "water-11",
                price = 1000,
                color = new Color32(79, 80, 255, 255),
            };
            allWaters[10] = water;

            water = new CosmeticWater
            {
                id = "water-12",
                price = 1000,
                color = new Color32(0, 212, 198, 255),
            };
            allWaters[11] = water;

            water = new CosmeticWater
            {
                id = "water-13",
                price = 1000,
                color = new Color32(0, 158, 85, 255),
            };
            allWaters[12] = water;

            water = new CosmeticWater
            {
                id = "water-14",
                price = 1000,
                color = new Color32(159, 122, 255, 255),
            };
            allWaters[13] = water;

            water = new CosmeticWater
            {
                id = "water-15",
                price = 1000,
                color = new Color32(236, 79, 99, 255),
            };
            allWaters[14] = water;

            // Indices 15 to 24 are limited waters costing 10000 with isLimited set. Most of them
            // also carry a remoteVarsCollection name and a bundleName. SetupRemoteVars is called
            // on each one while the dictionary is built.
            allWaters[15] = new CosmeticWater
            {
                id = "water-dracula",
                price = 10000,
                color = new Color32(251, 85, 59, 255),
                isLimited = true,
                remoteVarsCollection = "dracula",
                bundleName = "Vampy Pack",
            };
            allWaters[16] = new CosmeticWater
            {
                id = "water-frankenstein",
                price = 10000,
                color = new Color32(0, 146, 69, 255),
                isLimited = true,
                remoteVarsCollection = "frankenstein",
                bundleName = "Franky Pack",
            };
            allWaters[17] = new CosmeticWater
            {
                id = "water-pumpkin",
                price = 10000,
                color = new Color32(255, 142, 31, 255),
                isLimited = true,
                remoteVarsCollection = "pumpkin",
                bundleName = "Pumpkin Pack",
            };
            allWaters[18] = new CosmeticWater
            {
                id = "water-gingerbread",
                price = 10000,
                color = new Color32(209, 62,  7, 255),
                isLimited = true,
                remoteVarsCollection = "gingerbread",
                bundleName = "Gingerbread Pack",
            };
            allWaters[19] = new CosmeticWater
            {
                id = "water-grinch",
                price = 10000,
                color = new Color32(125, 242, 36, 255),
                isLimited = true,
                remoteVarsCollection = "grinch",
                bundleName = "Grinch Pack",
            };
            allWaters[20] = new CosmeticWater
            {
                id = "water-rudolph",
                price = 10000,
                color = new Color32(222, 109, 22, 255),
                isLimited = true,
                remoteVarsCollection = "rudolph",
                bundleName = "Rudolph Pack",
            };
            allWaters[21] = new CosmeticWater
            {
                id = "water-santa",
                price = 10000,
                color = new Color32(255, 154, 77, 255),
                isLimited = true,
                remoteVarsCollection = "santa",
                bundleName = "Santa Pack",
            };
            allWaters[22] = new CosmeticWater
            {
                id = "water-snowman",
                price = 10000,
                color = new Color32(196, 230, 245, 255),
                isLimited = true,
                remoteVarsCollection = "snowman",
                bundleName = "Snowman Pack",
            };
            // The cupid and valentine waters set isLimited but leave remoteVarsCollection and
            // bundleName unset, so those fields keep their defaults.
            allWaters[23] = new CosmeticWater
            {
                id = "water-cupid",
                price = 10000,
                color = new Color32(252, 83, 118, 255),
                isLimited = true,
            };
            allWaters[24] = new CosmeticWater
            {
                id = "water-valentine",
                price = 10000,
                color = new Color32(237, 92, 194, 255),
                isLimited = true,
            };

            // Must come after every water slot is filled, because it walks the whole array and
            // indexes each element.
            PutArrayToDictionary(allWaters, watersDict);

            //glass
            var glass = new CosmeticGlass
            {
                id = "glass-01",
                price = 0,
                color = new Color32(149, 165, 166, 255),
                resourcesName = "glass-01",
                faceSad = "emotions_2-03",
                faceHappy= "emotions_2-02",
                faceExcited = "emotions_2-01",
            };
            // Each glass pairs a resource name with three face names. In every entry here,
            // faceExcited, faceHappy and faceSad use the -01, -02 and -03 suffixes of the same
            // base name.
            allGlasses[0] = glass;

            glass = new CosmeticGlass
            {
                id = "glass-02",
                price = 4000,
                color = new Color32(181, 109, 41, 255),
                resourcesName = "glass-01",
                faceSad = "emotions_dog-03",
                faceHappy= "emotions_dog-02",
                faceExcited = "emotions_dog-01",
            };
            // Several glasses reuse the "glass-01" resource and differ only by colour and faces.
            // Every glass that names a glass_color resource uses a white colour instead.
            allGlasses[1] = glass;

            glass = new CosmeticGlass
            {
                id = "glass-03",
                price = 4000,
                color = new Color32(255, 143, 143, 255),
                resourcesName = "glass-01",
                faceSad = "emotions_pig-03",
                faceHappy= "emotions_pig-02",
                faceExcited = "emotions_pig-01",
            };
            allGlasses[2] = glass;

            glass = new CosmeticGlass
            {
                id = "glass-04",
                price = 4000,
                color = new Color32(242, 242, 242, 255),
                resourcesName = "glass-01",
                faceSad = "emotions_panda-03",
                faceHappy= "emotions_panda-02",
                faceExcited = "emotions_panda-01",
            };
            allGlasses[3] = glass;

            glass = new CosmeticGlass
            {
                id = "glass-05",
                price = 2000,
                color = new Color32(101, 102, 101, 255),
                resourcesName = "glass-01",
                faceSad = "emotions_cat_1-03",
                faceHappy = "emotions_cat_1-02",
                faceExcited = "emotions_cat_1-01",
            };
            allGlasses[4] = glass;

            glass = new CosmeticGlass
            {
                id = "glass-06",
                price = 2000,
                color = new Color32(255, 255, 0, 255),
                resourcesName = "glass-01",
                faceSad = "emotions_cat_2-03",
                faceHappy = "emotions_cat_2-02",
                faceExcited = "emotions_cat_2-01",
            };
            allGlasses[5] = glass;

            glass = new CosmeticGlass
            {
                id = "glass-07",
                price = 2000,
                color = new Color32(255, 255, 255, 255),
                resourcesName = "glass_color-08",
                faceSad = "emotions_unicorn-03",
                faceHappy = "emotions_unicorn-02",
                faceExcited = "emotions_unicorn-01",
            };
            // The first glass whose resource name differs from its usual base: glass-07 points at
            // glass_color-08 rather than a matching name.
            allGlasses[6] = glass;

            glass = new CosmeticGlass
            {
                id = "glass-08",
                price = 1000,
                color = new Color32(140, 158, 156, 255),
                resourcesName = "glass-01",
                faceSad = "emotions_person_1-03",
                faceHappy = "emotions_person_1-02",
                faceExcited = "emotions_person_1-01",
            };
            allGlasses[7] = glass;

            glass = new CosmeticGlass
            {
                id = "glass-09",
                price = 1000,
                color = new Color32(148, 165, 165, 255),
                resourcesName = "glass-01",
                faceSad = "emotions_person_2-03",
                faceHappy = "emotions_person_2-02",
                faceExcited = "emotions_person_2-01",
            };
            allGlasses[8] = glass;

            glass = new CosmeticGlass
            {
                id = "glass-010",
                price = 400,
                color = new Color32(255, 255, 255, 255),
                resourcesName = "glass-01",
                faceSad = "emotions_person_3-03",
                faceHappy = "emotions_person_3-02",
                faceExcited = "emotions_person_3-01",
            };
            allGlasses[9] = glass;

            glass = new CosmeticGlass
            {
                id = "glass-11",
                price = 150,
                color = new Color32(255, 255, 255, 255),
                resourcesName = "glass-01",
                faceSad = "emotions_squirrel-03",
                faceHappy = "emotions_squirrel-02",
                faceExcited = "emotions_squirrel-01",
            };
            allGlasses[10] = glass;

            // Limited glasses start at index 11. Only the dracula, frankenstein and pumpkin
            // entries name a remoteVarsCollection; the limited glasses after them leave it unset.
            allGlasses[11] = new CosmeticGlass
            {
                id = "glass-dracula",
                price = 10000,
                color = new Color32(77, 77, 77, 255),
                resourcesName = "glass-01",
                faceSad = "emotions_dracula-03",
                faceHappy = "emotions_dracula-02",
                faceExcited = "emotions_dracula-01",
                isLimited = true,
                remoteVarsCollection = "dracula",
            };
            allGlasses[12] = new CosmeticGlass
            {
                id = "glass-frankenstein",
                price = 10000,
                color = new Color32(255, 255, 255, 255),
                resourcesName = "glass_color-10",
                faceSad = "emotions_frankenstein-03",
                faceHappy = "emotions_frankenstein-02",
                faceExcited = "emotions_frankenstein-01",
                isLimited = true,
                remoteVarsCollection = "frankenstein",
            };
            allGlasses[13] = new CosmeticGlass
            {
                id = "glass-pumpkin",
                price = 10000,
                color = new Color32(255, 255, 255, 255),
                resourcesName = "glass_color-09",
                faceSad = "emotions_pumpkin-03",
                faceHappy = "emotions_pumpkin-02",
                faceExcited = "emotions_pumpkin-01",
                isLimited = true,
                remoteVarsCollection = "pumpkin",
            };
            allGlasses[14] = new CosmeticGlass
            {
                id = "glass-bird01",
                price = 10000,
                color = new Color32(255, 255, 0, 255),
                resourcesName = "glass-01",
                faceSad = "emotions_bird_1-03",
                faceHappy = "emotions_bird_1-02",
                faceExcited = "emotions_bird_1-01",
                isLimited = true,
            };
            allGlasses[15] = new CosmeticGlass
            {
                id = "glass-giraffe01",
                price = 10000,
                color = new Color32(255, 255, 255, 255),
                resourcesName = "glass_color-06",
                faceSad = "emotions_giraffe-03",
                faceHappy = "emotions_giraffe-02",
                faceExcited = "emotions_giraffe-01",
                isLimited = true,
            };
            allGlasses[16] = new CosmeticGlass
            {
                id = "glass-person06",
                price = 10000,
                color = new Color32(255, 255, 255, 255),
                resourcesName = "glass_color-07",
                faceSad = "emotions_person_6-03",
                faceHappy = "emotions_person_6-02",
                faceExcited = "emotions_person_6-01",
                isLimited = true,
            };
            allGlasses[17] = new CosmeticGlass
            {
                id = "glass-gingerbread",
                price = 10000,
                color = new Color32(255, 255, 255, 255),
                resourcesName = "glass_color-11",
                faceSad = "emotions_ginger-03",
                faceHappy = "emotions_ginger-02",
                faceExcited = "emotions_ginger-01",
                isLimited = true,
            };
            allGlasses[18] = new CosmeticGlass
            {
                id = "glass-grinch",
                price = 10000,
                color = new Color32(255, 255, 255, 255),
                resourcesName = "glass_color-12",
                faceSad = "emotions_grinch-03",
                faceHappy = "emotions_grinch-02",
                faceExcited = "emotions_grinch-01",
                isLimited = true,
            };
            allGlasses[19] = new CosmeticGlass
            {
                id = "glass-rudolph",
                price = 10000,
                color = new Color32(255, 255, 255, 255),
                resourcesName = "glass_color-15",
                faceSad = "emotions_rudolph-03",
                faceHappy = "emotions_rudolph-02",
                faceExcited = "emotions_rudolph-01",
                isLimited = true,
            };
            allGlasses[20] = new CosmeticGlass
            {
                id = "glass-santa",
                price = 10000,
                color = new Color32(255, 255, 255, 255),
                resourcesName = "glass_color-14",
                faceSad = "emotions_santa-03",
                faceHappy = "emotions_santa-02",
                faceExcited = "emotions_santa-01",
                isLimited = true,
            };
            allGlasses[21] = new CosmeticGlass
            {
                id = "glass-snowman",
                price = 10000,
                color = new Color32(255, 255, 255, 255),
                resourcesName = "glass_color-13",
                faceSad = "emotions_snowman-03",
                faceHappy = "emotions_snowman-02",
                faceExcited = "emotions_snowman-01",
                isLimited = true,
            };
            allGlasses[22] = new CosmeticGlass
            {
                id = "glass-bear01",
                price = 10000,
                color = new Color32(230, 147, 64, 255),
                resourcesName = "glass-01",
                faceSad = "emotions_bear_1-03",
                faceHappy = "emotions_bear_1-02",
                faceExcited = "emotions_bear_1-01",
                isLimited = true,
            };
            // Color.white is assigned here, where other entries use Color32 values; Unity converts
            // between Color and Color32 implicitly.
            allGlasses[23] = new CosmeticGlass
            {
                id = "glass-cupid",
                price = 10000,
                color = Color.white,
                resourcesName = "glass_color-16",
                faceSad = "emotions_cupid-03",
                faceHappy = "emotions_cupid-02",
                faceExcited = "emotions_cupid-01",
                isLimited = true,
            };
            allGlasses[24] = new CosmeticGlass
            {
                id = "glass-valentine-0",
                price = 10000,
                color = Color.white,
                resourcesName = "glass_color-18",
                faceSad = "emotions_boy_val-03",
                faceHappy = "emotions_boy_val-02",
                faceExcited = "emotions_boy_val-01",
                isLimited = true,
            };
            allGlasses[25] = new CosmeticGlass
            {
                id = "glass-valentine-1",
                price = 10000,
                color = Color.white,
                resourcesName = "glass_color-17",
                faceSad = "emotions_girl_val-03",
                faceHappy = "emotions_girl_val-02",
                faceExcited = "emotions_girl_val-01",
                isLimited = true,
            };

            // Runs only after all 26 glass slots are set.
            PutArrayToDictionary(allGlasses, glassesDict);

            //pencil
            var pencil = new CosmeticPencil
            {
                id = "pencil-01",
                price = 0,
                resourcesName = "pencil-01",
                inkColor = Color.black,
            };
            // Pencils carry an ink colour instead of a tint. pencil-01 is the free default and the
            // only entry using Color.black.
            allPencils[0] = pencil;

            pencil = new CosmeticPencil
            {
                id = "pencil-02",
                price = 2000,
                resourcesName = "pencil-02",
                inkColor = new Color32(74, 101, 165, 255),
            };
            allPencils[1] = pencil;

            pencil = new CosmeticPencil
            {
                id = "pencil-03",
                price = 2000,
                resourcesName = "pencil-03",
                inkColor = new Color32(121, 49, 118, 255),
            };
            allPencils[2] = pencil;

            pencil = new CosmeticPencil
            {
                id = "pencil-04",
                price = 2000,
                resourcesName = "pencil-04",
                inkColor = new Color32(50, 74, 170, 255),
            };
            allPencils[3] = pencil;

            pencil = new CosmeticPencil
            {
                id = "pencil-05",
                price = 1000,
                resourcesName = "pencil-05",
                inkColor = new Color32(0, 116, 145, 255),
            };
            allPencils[4] = pencil;

            pencil = new CosmeticPencil
            {
                id = "pencil-06",
                price = 1000,
                resourcesName = "pencil-06",
                inkColor = new Color32(23, 130, 92, 255),
            };
            allPencils[5] = pencil;

            pencil = new CosmeticPencil
            {
                id = "pencil-07",
                price = 400,
                resourcesName = "pencil-07",
                inkColor = new Color32(222, 33, 34, 255),
            };
            // Regular pencil prices fall in steps from 2000 down to 150 as the index rises; the
            // prices are fixed here and not computed from the index.
            allPencils[6] = pencil;

            pencil = new CosmeticPencil
            {
                id = "pencil-08",
                price = 400,
                resourcesName = "pencil-08",
                inkColor = new Color32(231, 33, 118, 255),
            };
            allPencils[7] = pencil;

            pencil = new CosmeticPencil
            {
                id = "pencil-09",
                price = 150,
                resourcesName = "pencil-09",
                inkColor = new Color32(239, 90, 38, 255),
            };
            allPencils[8] = pencil;

            pencil = new CosmeticPencil
            {
                id = "pencil-10",
                price = 150,
                resourcesName = "pencil-10",
                inkColor = new Color32(140, 97, 57, 255),
            };
            allPencils[9] = pencil;

            // Limited pencils fill indices 10 to 19. Their resource numbers do not follow id order
            // (dracula uses pencil-11, frankenstein uses pencil-13), so each pairing is set per
            // entry.
            allPencils[10] = new CosmeticPencil
            {
                id = "pencil-dracula",
                price = 10000,
                resourcesName = "pencil-11",
                inkColor = new Color32(147, 39, 143, 255),
                isLimited = true,
                remoteVarsCollection = "dracula",
            };
            allPencils[11] = new CosmeticPencil
            {
                id = "pencil-frankenstein",
                price = 10000,
                resourcesName = "pencil-13",
                inkColor = new Color32(96, 56, 19, 255),
                isLimited = true,
                remoteVarsCollection = "frankenstein",
            };
            allPencils[12] = new CosmeticPencil
            {
                id = "pencil-pumpkin",
                price = 10000,
                resourcesName = "pencil-12",
                inkColor = new Color32(57, 181, 74, 255),
                isLimited = true,
                remoteVarsCollection = "pumpkin",
            };
            allPencils[13] = new CosmeticPencil
            {
                id = "pencil-gingerbread",
                price = 10000,
                resourcesName = "pencil-15",
                inkColor = new Color32(237, 28, 36, 255),
                isLimited = true,
                remoteVarsCollection = "gingerbread",
            };
            allPencils[14] = new CosmeticPencil
            {
                id = "pencil-grinch",
                price = 10000,
                resourcesName = "pencil-16",
                inkColor = new Color32(0, 146, 69, 255),
                isLimited = true,
                remoteVarsCollection = "grinch",
            };
            allPencils[15] = new CosmeticPencil
            {
                id = "pencil-rudolph",
                price = 10000,
                resourcesName = "pencil-14",
                inkColor = new Color32(241, 90, 36, 255),
                isLimited = true,
                remoteVarsCollection = "rudolph",
            };
            allPencils[16] = new CosmeticPencil
            {
                id = "pencil-santa",
                price = 10000,
                resourcesName = "pencil-18",
                inkColor = new Color32(255, 0, 0, 255),
                isLimited = true,
                remoteVarsCollection = "santa",
            };
            allPencils[17] = new CosmeticPencil
            {
                id = "pencil-snowman",
                price = 10000,
                resourcesName = "pencil-17",
                inkColor = new Color32(41, 171, 226, 255),
                isLimited = true,
                remoteVarsCollection = "snowman",
            };
            // Like the matching waters, the cupid and valentine pencils set isLimited but no
            // remoteVarsCollection.
            allPencils[18] = new CosmeticPencil
            {
                id = "pencil-cupid",
                price = 10000,
                resourcesName = "pencil-19",
                inkColor = new Color32(255, 105, 140, 255),
                isLimited = true,
            };
            allPencils[19] = new CosmeticPencil
            {
                id = "pencil-valentine",
                price = 10000,
                resourcesName = "pencil-20",
                inkColor = new Color32(0, 199, 17, 255),
                isLimited = true,
            };

            // The last index is built here. The default grants below read element 0 of each array,
            // so they must follow all three array fills.
            PutArrayToDictionary(allPencils, pencilsDict);

            // Each category's first item is granted only when HasItem reports it as not owned, so
            // on an existing save the stored selection is kept. On a fresh store the item is
            // unlocked permanently and then made the current selection.
            if (!HasItem(Cosmetics.Type.Water , allWaters[0].id))
            {
                UnlockItem(Cosmetics.Type.Water, allWaters[0].id);
                UseItem(Cosmetics.Type.Water, allWaters[0].id);
            }
            if (!HasItem(Cosmetics.Type.Glass, allGlasses[0].id))
            {
                UnlockItem(Cosmetics.Type.Glass, allGlasses[0].id);
                UseItem(Cosmetics.Type.Glass, allGlasses[0].id);
            }
            if (!HasItem(Cosmetics.Type.Pencil, allPencils[0].id))
            {
                UnlockItem(Cosmetics.Type.Pencil, allPencils[0].id);
                UseItem(Cosmetics.Type.Pencil, allPencils[0].id);
            }
        }

        /// <summary>
        /// Calls SetupRemoteVars on each item, then indexes it by id. Both steps happen in the same
        /// pass, in array order.
        /// </summary>
        private static void PutArrayToDictionary<T>(T[] ts,Dictionary<string,T> dict) where T: CosmeticItem
        {
            for (var i = 0; i < ts.Length; ++i)
            {
                // A null slot throws NullReferenceException here, before anything is added for it.
                ts[i].SetupRemoteVars();
                // Dictionary.Add throws ArgumentException on a duplicate key, so ids must be
                // unique within a category. Items that come before the duplicate stay indexed when
                // it throws.
                dict.Add(ts[i].id, ts[i]);
            }
        }

        /// <summary>
        /// The numeric values are explicit. TypeToString maps each value to the lowercase word used
        /// inside every storage key.
        /// </summary>
        public enum Type
        {
            Water = 0,
            Glass = 1,
            Pencil = 2
        }

        /// <summary>
        /// Any value outside the three named members, such as a cast (Type)3, falls to the default
        /// branch and returns string.Empty.
        /// </summary>
        public static string TypeToString(Type type)
        {
            switch (type)
            {
                case Type.Water:
                    return "water";
                case Type.Glass:
                    return "glass";
                case Type.Pencil:
                    return "pencil";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The permanent-ownership flag key; for example, (Glass, "glass-02") gives
        /// "cosmetic_glass_glass-02". HasItem only tests whether this key exists, not its value.
        /// </summary>
        public static string CosmeticKey(Type type, string id)
        {
            return "cosmetic_" + TypeToString(type) + "_" + id;
        }

        /// <summary>
        /// There is one selection key per category, e.g. "cosmetic_used_pencil", so selecting a new
        /// item overwrites the previous choice.
        /// </summary>
        public static string CosmeticUsedKey(Type type)
        {
            return "cosmetic_used_" + TypeToString(type);
        }

        /// <summary>
        /// Uses the same prefix as CosmeticKey plus a suffix, e.g.
        /// "cosmetic_water_water-dracula_limited_duration". It holds the length of a timed unlock
        /// in seconds.
        /// </summary>
        public static string CosmeticLimitedDurationKey(Type type, string id)
        {
            return "cosmetic_" + TypeToString(type) + "_" + id + "_limited_duration";
        }

        /// <summary>
        /// Holds the start of a timed unlock in whole seconds, computed as DateTime ticks divided
        /// by 10,000,000 (100-nanosecond ticks to seconds).
        /// </summary>
        public static string CosmeticLimitedStartKey(Type type, string id)
        {
            return "cosmetic_" + TypeToString(type) + "_" + id + "_limited_start";
        }

        /// <summary>
        /// Stores the id without checking ownership or whether the id is in the catalogue. The
        /// GetUsed methods check it when they read it back.
        /// </summary>
        public static void UseItem(Type type, string id)
        {
            SecurePrefs.SetString(CosmeticUsedKey(type), id);
        }

        /// <summary>
        /// A permanent unlock: writes 1 to the flag key. HasItem then treats the item as owned,
        /// whatever the timed data says.
        /// </summary>
        public static void UnlockItem(Type type, string id)
        {
            SecurePrefs.SetInt(CosmeticKey(type, id), 1);
        }

        /// <summary>
        /// A timed unlock, with the duration in seconds: it saves the duration and the current UTC
        /// time in seconds. It does not write the permanent flag, so ownership lapses once the
        /// duration has passed. Calling it again restarts the clock and replaces the duration
        /// instead of adding to it.
        /// </summary>
        public static void UnlockItem(Type type, string id, long duration)
        {
            SecurePrefs.SetLong(CosmeticLimitedDurationKey(type, id), duration);
            SecurePrefs.SetLong(CosmeticLimitedStartKey(type, id), DateTime.UtcNow.Ticks / 10000000L);
        }

        /// <summary>
        /// An item is owned if its permanent flag exists, or if fewer than dur seconds have passed
        /// since start. Example: start 1000, dur 3600 and now 2000 gives 1000 &lt; 3600, so it is
        /// owned. At now 5000, 4000 &lt; 3600 is false, so it is not owned unless the flag key
        /// exists.
        /// </summary>
        public static bool HasItem(Type type, string id)
        {
            var dur = SecurePrefs.GetLong(CosmeticLimitedDurationKey(type, id));
            var start = SecurePrefs.GetLong(CosmeticLimitedStartKey(type, id));
            // The timed test uses strict less-than, so at exactly start plus dur the timer no
            // longer grants ownership.
            return SecurePrefs.HasKey(CosmeticKey(type, id)) || ((DateTime.UtcNow.Ticks / 10000000L) - start < dur);
        }

        /// <summary>
        /// Returns the seconds left on a timed unlock: the duration minus the time elapsed. With
        /// start 1000, dur 3600 and now 2000 it returns 2600; at now 5000 the raw -1400 is clamped
        /// to 0. It ignores the permanent flag, so a permanently owned item can report 0.
        /// </summary>
        public static long GetUnlockLimitedDuration(Type type, string id)
        {
            var dur = SecurePrefs.GetLong(CosmeticLimitedDurationKey(type, id));
            var start = SecurePrefs.GetLong(CosmeticLimitedStartKey(type, id));
            var delta = dur - ((DateTime.UtcNow.Ticks / 10000000L) - start);
            if (delta < 0) delta = 0;
            return delta;
        }

        /// <summary>
        /// An id not found in the dictionary falls back to allWaters[0] instead of null, so once
        /// Init has run a non-null id always yields an item. TryGetValue throws
        /// ArgumentNullException on a null id.
        /// </summary>
        public static CosmeticWater GetWater(string id)
        {
            CosmeticWater res;
            if (watersDict.TryGetValue(id, out res))
            {
                return res;
            }
            return allWaters[0];
        }

        /// <summary>
        /// Same lookup and fallback as GetWater, with allGlasses[0] as the default.
        /// </summary>
        public static CosmeticGlass GetGlass(string id)
        {
            CosmeticGlass res;
            if (glassesDict.TryGetValue(id, out res))
            {
                return res;
            }
            return allGlasses[0];
        }

        /// <summary>
        /// Same lookup and fallback as GetWater, with allPencils[0] as the default.
        /// </summary>
        public static CosmeticPencil GetPencil(string id)
        {
            CosmeticPencil res;
            if (pencilsDict.TryGetValue(id, out res))
            {
                return res;
            }
            return allPencils[0];
        }

        /// <summary>
        /// Resolves the stored selection through GetWater, then checks ownership again, because a
        /// timed unlock may have expired since the item was chosen. Example: a stored
        /// "water-dracula" with an expired timer and no flag returns allWaters[0] and stores
        /// "water-01". An unknown stored id resolves to the default, which Init has made owned, so
        /// it is returned without a rewrite.
        /// </summary>
        public static CosmeticWater GetUsedWater()
        {
            var water = GetWater(SecurePrefs.GetString(CosmeticUsedKey(Type.Water)));
            if (HasItem(Type.Water, water.id)) return water;

            // Writing the default back means later reads find an owned item directly and skip this
            // reset.
            UseItem(Type.Water, allWaters[0].id);
            return allWaters[0];
        }

        /// <summary>
        /// Same check-and-reset as GetUsedWater: a lapsed limited glass resets the stored selection
        /// to allGlasses[0].
        /// </summary>
        public static CosmeticGlass GetUsedGlass()
        {
            var glass = GetGlass(SecurePrefs.GetString(CosmeticUsedKey(Type.Glass)));
            if (HasItem(Type.Glass, glass.id)) return glass;

            UseItem(Type.Glass, allGlasses[0].id);
            return allGlasses[0];
        }

        /// <summary>
        /// Same check-and-reset as GetUsedWater: a lapsed limited pencil resets the stored
        /// selection to allPencils[0].
        /// </summary>
        public static CosmeticPencil GetUsedPencil()
        {
            var pencil = GetPencil(SecurePrefs.GetString(CosmeticUsedKey(Type.Pencil)));
            if (HasItem(Type.Pencil, pencil.id)) return pencil;

            UseItem(Type.Pencil, allPencils[0].id);
            return allPencils[0];
        }
    }
}
