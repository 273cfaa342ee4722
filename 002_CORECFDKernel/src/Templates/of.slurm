#!/bin/bash
#SBATCH --job-name=$caseName
#SBATCH --ntasks=$noProcessors
#SBATCH --output=$caseName-%j.log

cd "$SLURM_SUBMIT_DIR"
bash ./Allrun
