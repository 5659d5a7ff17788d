/*
 * Pins how cutscene ids map to resource folders in two components, without running a scene. Ids
 * whose first part is Quiz, Chat or Machine take two folder levels and the rest take one. The
 * resource manager prefixes "Cutscenes/" and appends the id unless the random-list flag is set,
 * while the bundle loader returns only the bare folder.
 */
using System;
using UnityEngine;
using Xunit;

public class CutsceneIdRulesTests
{
    [Fact]
    public void ResourceManagerTakesTwoFolderLevelsForQuizChatAndMachineOnly()
    {
        // Engine.Reset clears state so a lone component can be built; the string mapping needs no
        // started scene.
        Engine.Reset();
        var manager = new GameObject("Cutscenes").AddComponent<CutsceneResourceManager>();

        Assert.Equal("Cutscenes/Quiz/Animals/Quiz_Animals_01", manager.FilterCutsceneID("Quiz_Animals_01", false));
        Assert.Equal("Cutscenes/Chat/Random/Chat_Random_01", manager.FilterCutsceneID("Chat_Random_01", false));
        Assert.Equal("Cutscenes/Machine/Start/Machine_Start_1", manager.FilterCutsceneID("Machine_Start_1", false));
        Assert.Equal("Cutscenes/Filler/Filler_03", manager.FilterCutsceneID("Filler_03", false));
        Assert.Equal("Cutscenes/Transition/Transition_On_Game", manager.FilterCutsceneID("Transition_On_Game", false));
    }

    [Fact]
    public void ResourceManagerDropsTheIdForRandomListsAndFallsBackToOneLevel()
    {
        Engine.Reset();
        var manager = new GameObject("Cutscenes").AddComponent<CutsceneResourceManager>();

        Assert.Equal("Cutscenes/Quiz/Animals", manager.FilterCutsceneID("Quiz_Animals", true));
        Assert.Equal("Cutscenes/Filler", manager.FilterCutsceneID("Filler", true));
        // A bare "Quiz" has no second part, so it falls back to one level, and with the flag false
        // the id is appended again, giving Cutscenes/Quiz/Quiz.
        Assert.Equal("Cutscenes/Quiz/Quiz", manager.FilterCutsceneID("Quiz", false));
        Assert.Equal("Cutscenes/Quiz", manager.FilterCutsceneID("Quiz", true));
    }

    [Fact]
    public void AssetBundleFoldersKeepTwoLevelsForQuizChatMachineAndOneForTheRest()
    {
        Engine.Reset();
        var bundles = new GameObject("LoadAssetBundles").AddComponent<LoadAssetBundles>();

        Assert.Equal("Quiz/Animals", bundles.FilterCutsceneID("Quiz_Animals_3", false));
        // The bundle loader returns the same folder whether the flag is true or false.
        Assert.Equal("Chat/Random", bundles.FilterCutsceneID("Chat_Random_01", true));
        Assert.Equal("Intro", bundles.FilterCutsceneID("Intro_2", false));
        Assert.Throws<IndexOutOfRangeException>(() => bundles.FilterCutsceneID("Machine", false));
    }
}
