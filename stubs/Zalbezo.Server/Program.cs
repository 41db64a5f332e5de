// Stand-in for the missing server: run it, then open its address (see StandIn.Build).
Zalbezo.Server.StandIn.Build(args).Run();
