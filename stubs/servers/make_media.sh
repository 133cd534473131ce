#!/bin/bash
# Makes the media the FTP stand-in serves (stand-in for the Ellelia vocal pack, specific songs,
# intro and origin-force clips) with sox, from the files in data/: spoken clips are tone sweeps
# of set lengths, songs are clicks at their tempo over a quiet tone. Output: ../run/ftp/.
set -e
here=$(cd "$(dirname "$0")" && pwd)
data=$here/data
ftp=$here/../run/ftp
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
rm -rf "$ftp/Vocals" "$ftp/SpecificSongs" "$ftp/IntroWorkoutVocals" "$ftp/IntroProgramVocals" "$ftp/OriginForce"

rows() { tail -n +2 "$data/$1" | tr -d '\r'; }

# voice OUT SECONDS: a rising tone standing for a spoken clip
voice() {
  mkdir -p "$(dirname "$1")"
  sox -n -r 44100 -c 2 -C 64 "$1" synth "$2" sine 300-700 tremolo 6 60 vol 0.6 fade 0.05 "$2" 0.05
}

# song OUT SECONDS BPM: a click on every beat over a quiet tone
song() {
  mkdir -p "$(dirname "$1")"
  local period beats
  period=$(awk -v b="$3" 'BEGIN { printf "%.4f", 60 / b }')
  beats=$(awk -v s="$2" -v p="$period" 'BEGIN { n = int(s / p); if (n * p < s) n++; print n }')
  sox -n -r 44100 -c 2 "$tmp/beat.wav" synth 0.05 sine 1200 vol 0.8 pad 0 "$(awk -v p="$period" 'BEGIN { print p - 0.05 }')"
  sox "$tmp/beat.wav" "$tmp/clicks.wav" repeat $((beats - 1))
  sox -n -r 44100 -c 2 "$tmp/bed.wav" synth "$2" sine 220 vol 0.15
  sox -m "$tmp/clicks.wav" "$tmp/bed.wav" -C 64 "$1" trim 0 "$2"
}

for lang in french english; do
  p=FR_; [ $lang = english ] && p=EN_
  v=$ftp/Vocals/$lang
  # clips the intro and outro name (Workout.GenerateIntroVocals / GenerateOutroVocals)
  for c in Jingle:3 walking:3 Ending:2 Jingle_End:3 Jingle_End2:2 Jingle_End3:2 Ending_Next:2; do
    voice "$v/${c%:*}.mp3" "${c#*:}"
  done
  rows vocals.csv | while IFS=, read -r id type secs; do voice "$v/$p$id.mp3" "$secs"; done
  rows queue.csv | while IFS=, read -r qid user order style vtype wid nwid tpid rest; do
    voice "$v/workout$order.mp3" 2
    voice "$v/workout$((order + 1)).mp3" 2
    voice "$ftp/IntroWorkoutVocals/$lang/$wid.mp3" 3
    voice "$ftp/IntroWorkoutVocals/$lang/$nwid.mp3" 3
    voice "$ftp/IntroProgramVocals/$lang/$tpid.mp3" 3
  done
  rows songs.csv | while IFS=, read -r id file secs bpm; do song "$ftp/OriginForce/$lang/$file" "$secs" "$bpm"; done
done
rows specificsongs.csv | while IFS=, read -r folder file secs bpm; do song "$ftp/SpecificSongs/$folder/$file" "$secs" "$bpm"; done
