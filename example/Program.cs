/*
 * Runs one offline round in order: builds the scene through Playground, steps the engine loop,
 * grabs and holds the marker with the player's hand, fires three times, drives one paintball into
 * the wall, and then tips an open pod over the loader and feeds it the fill balls. Print writes
 * the loader's count text after each stage.
 */
using System;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

/// <summary>Does the engine's part for one offline round on the playground, and prints the loader's count as it goes.</summary>
public static class Program
{
    public static void Main()
    {
        Paintball paintball = Playground.BuildPaintball();
        Player player = Playground.BuildPlayer("Player", Vector3.zero);
        XRBaseInteractor hand = Playground.Hand(player);
        Paintball_Marker marker = Playground.BuildMarker(ScriptableObject.CreateInstance<MarkerStats>(), paintball,
            ScriptableObject.CreateInstance<GameEvent>());
        Paintball_Pod pod = Playground.BuildPod(Playground.BuildFillBall(), paintball);
        Collider wall = Playground.BuildWall(new Vector3(0f, 0f, 10f));
        EngineLoop.Step();
        Print("Marker loaded", marker);

        // Grab, ownership and hold come first, so the shots below are fired from a held marker.
        marker.StartManualInteraction(hand);
        marker.ChangeOwner();
        marker.HoldMarker(new SelectEnterEventArgs { interactorObject = hand });
        for (int i = 0; i < 3; i++)
        {
            marker.Shoot(new ActivateEventArgs { interactor = hand });
            // Ten loop steps pass after each pull before the count text is read.
            EngineLoop.Step(10);
            Print("Trigger pulled", marker);
        }

        // Takes the first paintball found; the array must hold at least one, or indexing throws.
        Paintball ball = UnityEngine.Object.FindObjectsOfType<Paintball>()[0];
        // The hit point keeps the ball's x and y and moves onto the wall's near face at
        // bounds.min.z; the normal Vector3.back points from that face toward the origin.
        Vector3 hitPoint = new Vector3(ball.transform.position.x, ball.transform.position.y, wall.bounds.min.z);
        ball.gameObject.SendMessage("OnCollisionEnter", new Collision(wall, hitPoint, Vector3.back));
        Console.WriteLine($"A paintball hit the wall at {hitPoint}; paint marks on the wall: {wall.transform.childCount}");

        pod.UpdateLayer(true);
        pod.LidOpen();
        // Rotating 180 degrees about x turns the pod upside down above the loader.
        pod.transform.rotation = Quaternion.Euler(180f, 0f, 0f);
        marker.Loader.gameObject.SendMessage("OnTriggerEnter", pod.GetComponentInChildren<Collider>());
        EngineLoop.Step(30);
        FillBall[] fillBalls = UnityEngine.Object.FindObjectsOfType<FillBall>();
        foreach (FillBall fillBall in fillBalls)
        {
            marker.Loader.gameObject.SendMessage("OnTriggerEnter", fillBall.GetComponent<Collider>());
        }

        EngineLoop.Step();
        Print($"The pod spilled {fillBalls.Length} fill balls over the open loader", marker);
    }

    private static void Print(string what, Paintball_Marker marker)
    {
        Console.WriteLine($"{what}: the loader shows {marker.Loader.ballsCount.text}");
    }
}
