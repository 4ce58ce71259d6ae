namespace SCTComputer.Teleporter
{
}
