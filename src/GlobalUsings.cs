// The types under SimCity/, Substrate/ and UnityTest/ are used unqualified throughout the game.
global using SimCity;
global using SimCity.MinigameFramework;
global using Substrate;
global using UnityTest;
