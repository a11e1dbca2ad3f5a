// In the program Action is System.Action; the RCP+ library's Action is written Britetec.RcpPlus.Action.
global using Action = System.Action;
